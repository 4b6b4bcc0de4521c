/*
 * Tracks a survivor by footsteps. Each Process first refreshes the target from the newest usable
 * step, scanning the list from its end, then lets AI_Move repath every 0.3 seconds. Once a target
 * is set only that survivor's steps count; if none is left the target becomes null and the action
 * ends.
 */
using UnityEngine;
using GameCore.Data.MapObjects;
using GameCore.Data;

namespace GameCore.Common.Game.AI.Actions.Maniac
{
	public class AI_FollowSteps : Common.AI_Move
	{
		public override void Init(PlayerAI player)
		{
			base.Init(player);

			repathTime = 0.3f;
		}

		public override void Process()
		{
			currentTarget = GetTarget();
			base.Process();
		}

		protected override GameInstance GetTarget()
		{
			Step step = null;
			for (int i = player.steps.Count - 1; i >= 0; i--)
			{
				step = player.steps[i];
				if (CheckStep(step))
				{
					break;
				}
				step = null;
			}

			return step != null ? step.player : null;
		}

		private bool CheckStep(Step step)
		{
			return (currentTarget == null || currentTarget == step.player) && step.time > 0f && IsSeen(step) && CheckTarget(step.player);
		}

		protected override bool CheckTarget(GameInstance target)
		{
			PlayerObject player = (PlayerObject)target;
			return target != null && player.CheckState(PlayerState.Normal, PlayerState.Wounded);
		}
	}
}
