using GameCore.Data;

namespace GameCore.Multiplayer
{
	/// <summary>
	/// A door (instanceId) was broken; direction is the angle, in degrees, the door is knocked
	/// towards.
	/// </summary>
	public class DoorBrokenEvent : GameEvent
	{
		public GameEventArgument<short> direction = new GameEventArgument<short>(0);

		public override GameEventType EventType => GameEventType.DoorBroken;

		protected override void AddData(GameEventInfo info)
		{
			direction.AddDataToInfo(info);
		}

		protected override void GetData(GameEventInfo info)
		{
			direction.GetDataFromInfo(info);
		}
	}
}
