using GameCore.Data;

namespace GameCore.Multiplayer
{
	/// <summary>
	/// A player's (instanceId) ability on a target ended: done when isDone, cancelled otherwise.
	/// </summary>
	public class EndAbilityEvent : GameEvent
	{
		public GameEventArgument<short> abilityId = new GameEventArgument<short>(0);
		public GameEventArgument<short> targetId = new GameEventArgument<short>(1);
		public GameEventArgument<bool> isDone = new GameEventArgument<bool>(2);

		public override GameEventType EventType => GameEventType.AbilityEnded;

		protected override void AddData(GameEventInfo info)
		{
			abilityId.AddDataToInfo(info);
			targetId.AddDataToInfo(info);
			isDone.AddDataToInfo(info);
		}

		protected override void GetData(GameEventInfo info)
		{
			abilityId.GetDataFromInfo(info);
			targetId.GetDataFromInfo(info);
			isDone.GetDataFromInfo(info);
		}
	}
}
