namespace GameSimulation.Utils
{
	/// <summary>
	/// Codes of the inputs a client sends to its game room; callers cast them to byte. They stay
	/// below 200 (Photon's own codes) and clear of the client's room requests 1, 2, 101, 105 and
	/// 107.
	/// </summary>
	public enum NetEventCodes : byte
	{
		Move = 10,
		UseAbility = 11,
		CancelAbility = 12,
		InspectPlayer = 13,
		MakeEmotion = 14,
	}
}
