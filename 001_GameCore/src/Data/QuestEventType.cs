/*
 * Serializable quest event kinds that count up from 0, except chapter_stars, which is fixed at
 * 100.
 */
using System;

namespace GameCore.Data
{
	[Serializable]
	public enum QuestEventType
	{
		kill_survivor,
		get_level,
		get_rank,
		escape_level,
		upgrade_skill,
		skill_points,
		free_survivor,
		repair_generator,
		heal_survivor,
		help_escape_level,
		chapter_stars = 100,
	}
}
