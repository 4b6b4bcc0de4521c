using GameCore.Data;

namespace GameCore.Multiplayer
{
	/// <summary>
	/// A player (instanceId) screamed. type is the ScreamType; x and y are the position in the
	/// serialized form of Point.SerializeX and SerializeY.
	/// </summary>
	public class ScreamEvent : GameEvent
	{
		public GameEventArgument<short> type = new GameEventArgument<short>(0);
		public GameEventArgument<int> x = new GameEventArgument<int>(1);
		public GameEventArgument<int> y = new GameEventArgument<int>(2);

		public override GameEventType EventType => GameEventType.Scream;

		protected override void AddData(GameEventInfo info)
		{
			type.AddDataToInfo(info);
			x.AddDataToInfo(info);
			y.AddDataToInfo(info);
		}

		protected override void GetData(GameEventInfo info)
		{
			type.GetDataFromInfo(info);
			x.GetDataFromInfo(info);
			y.GetDataFromInfo(info);
		}
	}
}
