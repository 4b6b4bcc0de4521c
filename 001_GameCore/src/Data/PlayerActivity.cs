/*
 * Player activity kinds: Idle, Free, Heal, Repair and Open.
 */
namespace GameCore.Data
{
	public enum PlayerActivity
	{
		Idle,
		Free,
		Heal,
		Repair,
		Open,
	}
}
