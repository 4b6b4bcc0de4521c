/*
 * Flees from the first maniac while that maniac is in sight. Each Process tries a grenade, holy
 * water, then an energy potion, repaths every 0.3 seconds along an EscapeStrong path built against
 * the maniac's position, and ends the flight after unseenTime seconds without sight.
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
	public class AI_EscapeManiac : Common.AI_Move
	{
		private float _unseenEscapeTime;
		private bool _isSeen;

		public float distance = 15f;

		public float unseenTime = 5f;

		public override bool finished
		{
			get { return base.finished || _unseenEscapeTime <= 0f; }
		}

		public override void Init(PlayerAI player)
		{
			base.Init(player);

			repathTime = 0.3f;
		}

		protected override void PrepareInner()
		{
			base.PrepareInner();

			_unseenEscapeTime = unseenTime;
		}

		public override bool Check()
		{
			return IsSeen(GetTarget());
		}

		public override void Process()
		{
			// The || chain stops at the first item that exists, so at most one is triggered per
			// Process.
			if(UseItem<GrenadeItem> () ||
				UseItem<HolyWater>() ||
				UseItem<SurvivorEnergyPotionItem>())
			{
				
			}

			base.Process();

			// Sight is checked after repathing, against the same maniac.
			_isSeen = IsSeen(currentTarget);

			_unseenEscapeTime -= player.level.timer.deltaTime;

			if(_isSeen) {
				_unseenEscapeTime = unseenTime;
			}
		}

		protected override void FindPath()
		{
			if(currentTarget == null)
				return;

			controller.Player.PlayerMovement.Input(
				PlayerMovement.pathfinder.ConstructPath(
					player.PlayerMovement.localPosition.value, 
					currentTarget.GetPosition(), 
					PathType.EscapeStrong
				)
			);
		}

		protected override GameInstance GetTarget()
		{
			return player.level.maniacs.FirstMatch(CheckTarget);
		}
	}
}
