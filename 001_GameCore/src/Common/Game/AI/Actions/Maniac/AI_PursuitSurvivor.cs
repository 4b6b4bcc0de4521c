/*
 * Chases a survivor who is normal or wounded and not invisible, aiming ahead of them along their
 * heading. A countdown of unseenTime seconds restarts whenever the survivor is within vision
 * distance, and the chase ends when it runs out.
 */
using UnityEngine;
using GameCore.Data;
using GameCore.Tools;
using GameCore.Common.Game.Abilities;
using GameCore.Data.MapObjects;
using GameCore.Common.Game.Movement;
using GameCore.Common.Game.Effects;

namespace GameCore.Common.Game.AI.Actions.Maniac
{
	public class AI_PursuitSurvivor : Common.AI_Move
	{
		/// <summary>
		/// Serves both as the repath interval and as the look-ahead time for predicting where the
		/// target will be.
		/// </summary>
		private float _repathTime = 0.35f;

		private float _unseenEscapeTime;
		private bool _isSeen;

		public float unseenTime = 5f;

		public override bool finished
		{
			get { return base.finished || _unseenEscapeTime <= 0f; }
		}

		public override void Init(PlayerAI player)
		{
			base.Init(player);

			repathTime = _repathTime;
		}

		protected override void PrepareInner()
		{
			base.PrepareInner();

			_unseenEscapeTime = unseenTime;
		}

		public override void Process()
		{
			// Sight is checked before base.Process, which may clear the target.
			_isSeen = IsSeen(currentTarget);

			_unseenEscapeTime -= player.level.timer.deltaTime;

			if(_isSeen) {
				_unseenEscapeTime = unseenTime;
			}

			base.Process();
		}

		protected override void FindPath()
		{
			if(currentTarget != null) 
			{
				var target = (PlayerObject)currentTarget;

				// A moving target at speed 4 is aimed at 4 × 0.35 = 1.4 ahead along its rotation;
				// a still one at its current position.
				Point predictedTargetPosition = target.PlayerMovement.StillMoving ? target.speed.value * _repathTime * Point.FromAngle(target.rotation.value) : new Point(0, 0);
				controller.Player.PlayerMovement.Input(target.position.value + predictedTargetPosition);
			}
		}

		protected override bool IsSeen(GameInstance target, float range = 0f)
		{
			if(range <= 0f)
				range = player.data.visionDistance;

			// Sight here is plain distance, with no visibility test.
			return target != null && player.position.value.Distance(target.Position.value) <= range;
		}

		protected override GameInstance GetTarget()
		{
			return player.level.survivors.FirstMatch(CheckTarget);
		}

		protected override bool CheckTarget(GameInstance target)
		{
			if (target == null)
				return false;

			var player = (PlayerObject)target;

			if (player.PlayerEffects.HasEffect<InvisibilityEffect>())
				return false;

			// Before Prepare completes, isActive is false and the survivor must be in range; once
			// active, the chosen survivor stays valid out of sight until the countdown ends.
			return base.CheckTarget(target) && player.CheckState(PlayerState.Normal, PlayerState.Wounded) && (isActive || IsSeen(target));
		}
	}
}
