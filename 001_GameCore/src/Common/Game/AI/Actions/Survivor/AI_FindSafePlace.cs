/*
 * Moves clear of the first maniac when fear is high, along an EscapeSimple path built against the
 * maniac's position, trying the same three items each Process as AI_EscapeManiac.
 */
using UnityEngine;
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Items;
using GameCore.Common.Game.Movement;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.AI.Actions.Survivor
{
	public class AI_FindSafePlace : Common.AI_Move
	{
		public float fearThreshold = 0.7f;

		public float distance = 20f;

		public override bool finished
		{
			// Starts at fear 0.7 or more but stops only at 0.4 or less, so fear of 0.5 keeps it
			// running.
			get { return base.finished || player.fear.value <= 0.4f; }
		}

		public override void Process()
		{
			if(UseItem<GrenadeItem>() ||
				UseItem<HolyWater>() ||
				UseItem<SurvivorEnergyPotionItem>())
			{
				
			}

			base.Process();

			// On the first activation the first interval is the default 0.5; after this line every
			// interval is 1 second.
			repathTime = 1f;
		}

		protected override void FindPath()
		{
			if(currentTarget == null)
				return;

			controller.Player.PlayerMovement.Input(
				PlayerMovement.pathfinder.ConstructPath(
					player.PlayerMovement.localPosition.value, 
					currentTarget.GetPosition(), 
					PathType.EscapeSimple
				)
			);
		}

		public override bool Check()
		{
			return player.fear.value >= fearThreshold && base.Check();
		}

		protected override GameInstance GetTarget()
		{
			return player.level.maniacs.FirstMatch(CheckTarget);
		}
	}
}
