/*
 * Uses Teleport on the first survivor who is stunned and in sight; finished keeps checking both
 * instead of matching the ability's own target.
 */
using UnityEngine;
using GameCore.Data;
using GameCore.Tools;
using GameCore.Common.Game.Abilities;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.AI.Actions.Maniac
{
	public class AI_TeleportSurvivor : Common.AI_AbilityPath<Teleport>
	{
		protected override GameInstance GetTarget()
		{
			return player.level.survivors.FirstMatch(CheckTarget);
		}

		protected override bool CheckTarget(GameInstance target)
		{
			var player = (PlayerObject)target;
			return target != null && IsSeen(target) && player.CheckState(PlayerState.Stunned);
		}
	}
}
