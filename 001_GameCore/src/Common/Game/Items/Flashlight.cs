/*
 * An item that, when applied to a player, starts a FlashlightEffect carrying this item's
 * visionDebuff for the item's duration. It replaces the base target check and the base distance
 * check with reactive cells, and it limits use to targets within Range of the carrier.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.Items
{
	public class Flashlight : BaseItem
	{
		public float visionDebuff;
		
		public override bool OverridesTargetValidation
		{
			get { return true; }
		}

		public override bool OverridesAvailableDistance
		{
			get { return true; }
		}

		public override ItemGroupTypes CooldownGroup
		{
			get { return ItemGroupTypes.Survivor_Flashlight; }
		}

		public virtual float Range
		{
			get { return 5f; }
		}

		public Flashlight(ItemData data) : base(data)
		{
		}

		protected override BaseItemAbility GetAbility(PlayerObject carrier)
		{
			return carrier.PlayerAbilities.GetAbility<UseFlashlightAbility>();
		}

		protected override void ApplyInternal(PlayerObject target)
		{
			target.PlayerEffects.StartEffect<FlashlightEffect>(effect => effect.visionDebuff.value = visionDebuff, duration);
		}

		protected override ICell<bool> CreateTargetValidation(GameInstance target)
		{
			var targetPlayer = (PlayerObject)target;
			// The target is valid only while it has no active FlashlightEffect and is not
			// stealthed. A player who is already lit or is hidden cannot be picked.
			return targetPlayer.PlayerEffects.GetEffect<FlashlightEffect>().active.Map(act => !act).Merge(targetPlayer.PlayerProperties.stealth, (prev, stealth) => prev && !stealth);
		}

		protected override ICell<bool> CreateAvailableDistanceValidationInternal(GameInstance carrier, GameInstance target)
		{
			// The cell re-evaluates as the level's distance cell changes. With the default Range
			// of 5, a distance of 4.9 yields true and a distance of 5.1 yields false.
			return carrier.level.LevelDistances.GetDistanceCell(carrier, target).Map(dist => dist <= Range);
		}
	}
}
