/*
 * Drives the Free ability at its available target, only while the player itself is normal or
 * wounded.
 */
using UnityEngine;
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.AI.Actions.Survivor
{
	public class AI_FreePlayer : Common.AI_AbilityPath<Free>
	{
		protected override BaseAbility GetAbility(GameInstance target)
		{
			return NextAbility<Free>(target);
		}

		public override bool Check()
		{
			return base.Check() && player.CheckState(PlayerState.Normal, PlayerState.Wounded);
		}
	}
}
