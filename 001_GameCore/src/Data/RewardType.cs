/*
 * Serializable reward kinds with every number written out, 0 through 13. Reordering or inserting
 * members therefore never changes the value of an existing one.
 */
using System;
using Marshall = System.Runtime.InteropServices.Marshal;

namespace GameCore.Data
{
	/// <summary>
	/// Keep the existing numbers stable.
	/// </summary>
	[Serializable]
	public enum RewardType
	{
		Default = 0,
		Character = 1,
		Exp = 2,
		Gold = 3,
		Item = 4,
		Level = 5,
		SkillPoint = 6,
		Map = 7,
		Chest = 8,
		FriendMode = 9,
		Clans = 10,
		Raid = 11,
		Chapter = 12,
		QuestStars = 13,
	}
}
