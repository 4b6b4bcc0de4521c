/*
 * Walks to a randomly chosen unopened chest while the player has a free item slot. The
 * AITargetPicker built in Init filters the level's chests and picks one at random, and CheckTarget
 * ends the move once the chest is opened or the player is within 1.3 of it.
 */
using UnityEngine;
using GameCore.Data;
using GameCore.Data.MapObjects;

using GameCore.Tools;
using GameCore.Common.Game.Items;

/// <summary>
/// Двигаться к сундуку
/// </summary>
namespace GameCore.Common.Game.AI.Actions.Common
{
	public class AI_MoveChest : AI_Move
	{
		private AITargetPicker<Chest> _targetPicker;

		public override void Init(PlayerAI player)
		{
			base.Init(player);

			_targetPicker = new AITargetPicker<Chest>(
				controller.Player,
				() => controller.Player.level.chests,
				(Chest gen) => !gen.opened.value,
				controller.Player.level.random.GetRandomFromRange
			);
		}

		public override bool Check()
		{
			return player.PlayerItems.HasEmptySlot() && _targetPicker.HasTarget();
		}

		protected override GameInstance GetTarget()
		{
			return _targetPicker.GetRandom();
		}

		protected override bool CheckTarget(GameInstance target)
		{
			Chest chest = (Chest)target;
			return base.CheckTarget(target) && !chest.opened.value && target.Distance(player) > 1.3f;
		}

		public override void Dispose()
		{
			if(Disposed)
				return;

			_targetPicker.DisposeSafe(ref _targetPicker);

			base.Dispose();
		}
	}
}
