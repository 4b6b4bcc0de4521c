/*
 * Character view kinds, numbered explicitly from 0 through 7.
 */
namespace GameCore.Data
{
	public enum CharacterViewTypes
	{
		Runner = 0,
		Medic = 1,
		Hunter = 2,
		Rogue = 3,
		Soldier = 4,
		Scientist = 5,
		Butcher = 6,
		Cultist	= 7
	}
}
