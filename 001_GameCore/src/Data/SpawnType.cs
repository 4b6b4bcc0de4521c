/*
 * Serializable spawn kinds, numbered from 0 for Survivor to 7 for Exit.
 */
using System;

namespace GameCore.Data
{
	[Serializable]
	public enum SpawnType
	{
		Survivor,
		Maniac,
		Generator,
		Door,
		Chest,
		Cages,
		Gate,
		Exit,
	}
}
