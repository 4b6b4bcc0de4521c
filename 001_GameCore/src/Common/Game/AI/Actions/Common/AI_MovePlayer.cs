/*
 * Walks toward the first survivor accepted by CheckTarget; the State field names the state that
 * survivor must be in.
 */
using UnityEngine;
using GameCore.Data;
using GameCore.Tools;
using GameCore.Common.Game.Abilities;
using GameCore.Data.MapObjects;

/// <summary>
/// Двигаться к сопернику (игроку)
/// </summary>
namespace GameCore.Common.Game.AI.Actions.Common
{
	public class AI_MovePlayer : AI_Move
	{
		protected override GameInstance GetTarget()
		{
			return player.level.survivors.FirstMatch(CheckTarget);
		}

		protected override bool CheckTarget(GameInstance target)
		{
			// The local player is the target; this.player is the one being controlled.
			var player = (PlayerObject)target;

			if(player == null)
				return false;

			if(this.player.PlayerAbilities.CurrentAbility.value is HealSelf)
				return false;

			// A wounded player does not approach a locked survivor.
			if(player.state.value == PlayerState.Locked && this.player.state.value == PlayerState.Wounded)
				return false;

			return this.player != target && base.CheckTarget(target) && player.CheckState(State);
		}
	}
}
