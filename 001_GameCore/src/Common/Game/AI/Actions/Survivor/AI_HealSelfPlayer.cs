/*
 * Drives the HealSelf ability, but only while the player is more than 10 from the maniac spawn.
 */
using UnityEngine;
using GameCore.Data;
using GameCore.Tools;
using GameCore.Common.Game.Abilities;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.AI.Actions.Survivor
{
	public class AI_HealSelfPlayer : Common.AI_AbilityPath<HealSelf>
	{
		public override bool Check()
		{
			return CheckPosition() && base.Check();
		}

		protected bool CheckPosition()
		{
			return player.level.maniacSpawn.position.Distance(controller.Player.GetPosition()) > 10f;
		}
	}
}
