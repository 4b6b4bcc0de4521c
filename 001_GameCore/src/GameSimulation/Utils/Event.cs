namespace GameSimulation.Utils
{
	/// <summary>
	/// Codes of the events the lobby sends to its clients. They are passed to
	/// IGameHost.BroadcastEvent as bytes; the client's lobby handler switches on the same numbers.
	/// </summary>
	public static class Event
	{
		public const byte EventUpdateRoom = 1;
		public const byte EventJoinRoom = 2;
		public const byte EventLobbyLeave = 3;
		public const byte EventCustomMessage = 150;
	}
}
