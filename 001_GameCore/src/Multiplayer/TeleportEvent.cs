using GameCore.Data;

namespace GameCore.Multiplayer
{
	/// <summary>
	/// A player (instanceId) was moved into the cage cageId.
	/// </summary>
	public class TeleportEvent : GameEvent
	{
		public GameEventArgument<short> cageId = new GameEventArgument<short>(0);

		public override GameEventType EventType => GameEventType.Teleport;

		protected override void AddData(GameEventInfo info)
		{
			cageId.AddDataToInfo(info);
		}

		protected override void GetData(GameEventInfo info)
		{
			cageId.GetDataFromInfo(info);
		}
	}
}
