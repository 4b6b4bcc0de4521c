/*
 * Drives the Unlock ability at its available target while the player has a free item slot.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Data;

namespace GameCore.Common.Game.AI.Actions.Survivor
{
	public class AI_UnlockChest : Common.AI_AbilityPath<Unlock>
	{
		public override bool Check()
		{
			return player.PlayerItems.HasEmptySlot() && base.Check();
		}
	}
}
