/*
 * Base for actions that walk to a GameInstance. PrepareInner picks the target with GetTarget and
 * sends a path, then Process counts down repathTime and resends the target's current position each
 * time it expires, so moving targets are followed. The action ends when the target fails
 * CheckTarget or the player stops moving.
 */
using UnityEngine;
using GameCore.Data.MapObjects;
using GameCore.Data;

namespace GameCore.Common.Game.AI.Actions.Common
{
	public class AI_Move : AIBaseAction
	{
		protected GameInstance currentTarget;

		private float _repathTime;

		protected float repathTime = 0.5f;

		public override bool finished
		{
			get { return base.finished || !CheckTarget(currentTarget) || !isMoving; }
		}

		public override bool Check()
		{
			return GetTarget() != null;
		}

		protected override void PrepareInner()
		{
			currentTarget = GetTarget();

			FindPath();

			_repathTime = repathTime;
		}

		public override void Process()
		{
			base.Process();

			// Zero or less turns off both repathing and the empty-position check.
			if(repathTime <= 0f)
				return;

			_repathTime -= player.level.timer.deltaTime;

			if(currentTarget == null)
				return;

			if(currentTarget.GetPosition().empty) {
				currentTarget = null;
				return;
			}

			// With repathTime 0.5 and a 0.1 second frame delta, the path is resent every fifth
			// Process.
			if(_repathTime > 0f)
				return;

			FindPath();

			_repathTime = repathTime;
		}

		protected virtual void FindPath()
		{
			if(currentTarget != null)
				controller.Player.PlayerMovement.Input(currentTarget.GetPosition());
		}

		protected virtual GameInstance GetTarget()
		{
			return null;
		}

		protected virtual bool CheckTarget(GameInstance target)
		{
			return target != null;
		}

		protected override void Clear()
		{
			currentTarget = null;
		}

		public override void Dispose()
		{
			if(Disposed)
				return;

			currentTarget = null;

			base.Dispose();
		}
	}
}
