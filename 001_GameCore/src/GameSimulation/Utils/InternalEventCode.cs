namespace GameSimulation.Utils
{
	/// <summary>
	/// Codes of the events a game room sends to its clients; callers cast them to byte.
	/// </summary>
	public enum InternalEventCode
	{
		Init = 1,
		Update = 2,
		EndGameMessage = 3,
	}
}
