namespace GameCore.Multiplayer
{
	/// <summary>
	/// Tells a player (instanceId) that the server refused its ability input. It carries no data.
	/// </summary>
	public class StartAbilityFailedEvent : GameEvent
	{
		public override GameEventType EventType => GameEventType.AbilityStartFailed;
	}
}
