/*
 * Playable maps, numbered from 1, so no member has the value 0.
 */
namespace GameCore.Data
{
	public enum Map
	{
		Bunker = 1,
		Village = 2,
		City = 3,
	}
}
