using GameCore.Data;

namespace GameCore.Multiplayer
{
	/// <summary>
	/// A generator (instanceId) exploded; notify says whether players get a minimap notification.
	/// </summary>
	public class ExplodeEvent : GameEvent
	{
		public GameEventArgument<bool> notify = new GameEventArgument<bool>(0);

		public override GameEventType EventType => GameEventType.Explosion;

		protected override void AddData(GameEventInfo info)
		{
			notify.AddDataToInfo(info);
		}

		protected override void GetData(GameEventInfo info)
		{
			notify.GetDataFromInfo(info);
		}
	}
}
