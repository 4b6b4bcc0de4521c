/*
 * Player condition states, running from Normal through Dead, Escaped and Disconnected.
 */
namespace GameCore.Data
{
	public enum PlayerState
	{
		Normal,
		Adrenaline,
		Wounded,
		Stunned,
		Locked,
		Dead,
		Escaped,
		Disconnected,
	}
}
