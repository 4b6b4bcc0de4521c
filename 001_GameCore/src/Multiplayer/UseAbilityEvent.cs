using GameCore.Data;

namespace GameCore.Multiplayer
{
	/// <summary>
	/// A player (instanceId) started an ability on a target, optionally from an item's drop
	/// (sourceId, 0 for none). reconnect is 1 when the event replays the receiver's own running
	/// ability after a rejoin.
	/// </summary>
	public class UseAbilityEvent : GameEvent
	{
		public GameEventArgument<short> abilityId = new GameEventArgument<short>(0);
		public GameEventArgument<short> targetId = new GameEventArgument<short>(1);
		public GameEventArgument<short> sourceId = new GameEventArgument<short>(2);
		public GameEventArgument<byte> reconnect = new GameEventArgument<byte>(3);

		public override GameEventType EventType => GameEventType.Ability;

		protected override void AddData(GameEventInfo info)
		{
			abilityId.AddDataToInfo(info);
			targetId.AddDataToInfo(info);
			sourceId.AddDataToInfo(info);
			reconnect.AddDataToInfo(info);
		}

		protected override void GetData(GameEventInfo info)
		{
			abilityId.GetDataFromInfo(info);
			targetId.GetDataFromInfo(info);
			sourceId.GetDataFromInfo(info);
			reconnect.GetDataFromInfo(info);
		}
	}
}
