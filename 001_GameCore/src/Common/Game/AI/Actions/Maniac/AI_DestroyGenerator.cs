/*
 * Drives the BreakGenerator ability at its available target, allowed only while the level's power
 * is off.
 */
using UnityEngine;
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.AI.Actions.Maniac
{
	public class AI_DestroyGenerator : Common.AI_AbilityPath<BreakGenerator>
	{
		public override bool finished
		{
			get
			{
				if(currentTarget == null || currentAbility == null)
					return true;

				// Unlike AI_DestroyDoor, the target status is fetched again on every read of
				// finished.
				var status = currentAbility.GetAbilityTargetStatus(currentTarget);

				if(status.IsDone.value)
					return true;

				if(!status.IsTargetValid.value || !status.IsTargetWithinAvailableRange.value || !status.IsTargetVisiblilityValid.value)
					return true;

				if (!currentAbility.UseAllowedOrCurrent.value || !currentAbility.IsCarrierInValidState.value || !currentAbility.IsActive.value || currentAbility.IsSilent.value)
					return true;

				return false;
			}
		}

		public override bool Check()
		{
			return base.Check() && !player.level.powerOn.value;
		}
	}
}
