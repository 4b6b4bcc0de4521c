/*
 * Character property identifiers in two numbered blocks. NoProperty is 0, and survivor properties
 * count up from 1 to Survivor_slots at 30. Maniac properties start a second block at 101.
 */
namespace GameCore.Data
{
	public enum CharacterPropertyEnum
	{
		NoProperty,
		Survivor_speed,
		Survivor_unlock,
		Survivor_free,
		Survivor_open_gate,
		Survivor_repair,
		Survivor_explosion_chance,
		Survivor_heal,
		Survivor_hurt_chance,
		Survivor_heal_self,
		Survivor_wounded_penalty,
		Survivor_death_time,
		Survivor_adrenaline_bonus,
		Survivor_recover,
		Survivor_steps_time,
		Survivor_steps_wounded_time,
		Survivor_critical_avoid,
		Survivor_fear_scream_out,
		Survivor_fear_scream_far,
		Survivor_fear_scream_mid,
		Survivor_fear_scream_close,
		Survivor_fear_action_speed_far,
		Survivor_fear_action_speed_mid,
		Survivor_fear_action_speed_close,
		Survivor_fear_scream_chance,
		Survivor_pain_scream_chance,
		Survivor_item_chance,
		Survivor_exp_bonus,
		Survivor_dodge_chance,
		Survivor_exp_bonus_free,
		Survivor_slots,
		/// <summary>
		/// The explicit 101 restarts numbering, so every later maniac member counts up from it,
		/// ending with Maniac_slots at 121. Adding survivor members changes only survivor values as
		/// long as the block stays under 101.
		/// </summary>
		Maniac_speed = 101,
		Maniac_break_door,
		Maniac_break_generator,
		Maniac_break_chest,
		Maniac_break_gate,
		Maniac_critical,
		Maniac_hit_recover_time,
		Maniac_teleport_time,
		Maniac_notification,
		Maniac_steps_speedup,
		Maniac_steps_slowdown,
		Maniac_fear_scream_out,
		Maniac_fear_scream_far,
		Maniac_fear_scream_mid,
		Maniac_fear_scream_close,
		Maniac_fear_action_speed_far,
		Maniac_fear_action_speed_mid,
		Maniac_fear_action_speed_close,
		Maniac_item_chance,
		Maniac_exp_bonus,
		Maniac_slots,
	}
}
