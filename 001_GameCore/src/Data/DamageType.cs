/*
 * Damage kinds: Blood is 0 and Poison is 1.
 */
namespace GameCore.Data
{
	public enum DamageType
	{
		Blood,
		Poison
	}
}
