/*
 * Keeps a wounded survivor idle to be healed, issuing no input of its own. It lasts while the
 * player is more than 10 from the maniac spawn and another survivor is seen within 6, is normal or
 * wounded, is not the target of a HealSelf ability, and is either moving or within 3.
 */
using UnityEngine;
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.AI.Actions.Survivor
{
	public class AI_AskHeal : Common.AI_Idle
	{
		private const float maniacSpawnDistance = 10f;
		private const float seenDistance = 6f;
		private const float healDistance = 3f;

		public override bool finished
		{
			get
			{
				// Пока выполняет действие, проверяем состояния, если они не валидны, то завершаем
				return !Check();
			}
		}

		public override bool Check()
		{
			return base.Check() && CheckState() && CheckPosition() && HasTarget();
		}

		protected bool CheckState()
		{
			return player.CheckState(PlayerState.Wounded);
		}

		protected bool CheckPosition()
		{
			return player.level.maniacSpawn.position.Distance(player.GetPosition()) > maniacSpawnDistance;
		}

		protected bool HasTarget()
		{
			return player.level.survivors.FirstMatch(CheckTarget) != null;
		}

		protected bool CheckTarget(GameInstance target)
		{
			var player = (PlayerObject)target;

			if (player == null || this.player.level.LevelAbilities.IsTargetOfAbility<HealSelf>(player).value)
				return false;

			return this.player != target && IsSeen(target, seenDistance) && (player.PlayerMovement.StillMoving || this.player.Distance(target) < healDistance) && player.CheckState(PlayerState.Normal, PlayerState.Wounded);
		}
	}
}
