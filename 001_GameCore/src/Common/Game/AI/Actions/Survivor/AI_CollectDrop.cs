/*
 * Walks to the nearest uncollected drop whose visibility within 8 is not blocked, while the player
 * has a free item slot.
 */
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.AI.Actions.Survivor
{
	public class AI_CollectDrop : Common.AI_Move
	{
		public override bool Check()
		{
			return player.PlayerItems.HasEmptySlot() && base.Check();
		}
		
		protected override GameInstance GetTarget()
		{
			GameInstance inst = null;
			float distance = 0f;

			foreach(DropObject drop in player.level.drops)
			{
				if(drop.collected.value)
					continue;
				if((player.level.LevelVisibility.GetVisibility(player, drop, 8f, false) & VisibilityBlock.AbilityBlockWithoutDoors) != 0)
					continue;

				// The first candidate seeds the search and a later one replaces it only when
				// strictly closer: drops at 5 and 3 yield the one at 3.
				if(inst == null) {
					inst = drop;
					distance = drop.Distance(player);
					continue;
				}

				var newDist = drop.Distance(player);

				if(newDist < distance) {
					inst = drop;
					distance = newDist;
				}
			}

			return CheckTarget(inst) ? inst : null;
		}

		protected override bool CheckTarget(GameInstance target)
		{
			// A drop whose progress has reached 1 no longer counts as a target.
			return base.CheckTarget(target) && !IsComplete(target);
		}
	}
}
