using GameCore.Data;

namespace GameCore.Multiplayer
{
	/// <summary>
	/// The server's result of a player's (instanceId) hit ability on a target. The result travels
	/// as a byte; HitResultType reads and writes it as the enum.
	/// </summary>
	public class HitResultEvent : GameEvent
	{
		public GameEventArgument<short> abilityId = new GameEventArgument<short>(0);
		public GameEventArgument<short> targetId = new GameEventArgument<short>(1);
		public GameEventArgument<byte> hitResult = new GameEventArgument<byte>(2);

		public HitResultTypes HitResultType
		{
			get { return (HitResultTypes) hitResult.value; }
			set { hitResult.value = (byte) value; }
		}

		public override GameEventType EventType => GameEventType.HitResult;

		protected override void AddData(GameEventInfo info)
		{
			abilityId.AddDataToInfo(info);
			targetId.AddDataToInfo(info);
			hitResult.AddDataToInfo(info);
		}

		protected override void GetData(GameEventInfo info)
		{
			abilityId.GetDataFromInfo(info);
			targetId.GetDataFromInfo(info);
			hitResult.GetDataFromInfo(info);
		}
	}
}
