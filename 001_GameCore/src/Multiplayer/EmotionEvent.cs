using GameCore.Data;

namespace GameCore.Multiplayer
{
	/// <summary>
	/// A player (instanceId) shows an emotion.
	/// </summary>
	public class EmotionEvent : GameEvent
	{
		public GameEventArgument<byte> emotion = new GameEventArgument<byte>(0);

		public override GameEventType EventType => GameEventType.Emotion;

		protected override void AddData(GameEventInfo info)
		{
			emotion.AddDataToInfo(info);
		}

		protected override void GetData(GameEventInfo info)
		{
			emotion.GetDataFromInfo(info);
		}
	}
}
