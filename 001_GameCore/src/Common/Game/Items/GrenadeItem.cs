/*
 * Defines grenade items: applying one starts a grenade stun effect on the target for the item's
 * duration. A target counts as valid only while it is neither stunned by a grenade nor stealthed.
 * It must also be within Range of the carrier. Each check is a reactive cell that follows changes
 * in effects, stealth and position. The three subclasses add no behaviour; they differ only in
 * their item data.
 */
using System;
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using ZergRush.ReactiveCore;

namespace GameCore.Common.Game.Items
{
	public class GrenadeItem : BaseItem
	{
        public override bool OverridesTargetValidation { get { return true; } }
        public override bool OverridesAvailableDistance { get { return true; } }
        public override ItemGroupTypes CooldownGroup => ItemGroupTypes.Survivor_Grenade;

        /// <summary>
        /// Subclasses may override this; the distance check is inclusive, so a distance of exactly
        /// 5 still passes.
        /// </summary>
        public virtual float Range => 5f;
        public GrenadeItem(ItemData data) : base(data)
			
		{
		}

        protected override void ApplyInternal(PlayerObject target)
        {
            target.PlayerEffects.StartEffect<GrenadeStunEffect>(duration);
        }

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseGrenadeAbility>();
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            var player = (PlayerObject) target;
            // Example: an unstunned but stealthed target maps to true, then merges with stealth
            // true to give false.
            return player.PlayerEffects.GetEffect<GrenadeStunEffect>().active.Map(act => !act).Merge(
                player.PlayerProperties.stealth, (prev, stealth) => prev && !stealth);
        }
        
        protected override ICell<bool> CreateAvailableDistanceValidationInternal(GameInstance carrier, GameInstance target)
        {
            return carrier.level.LevelDistances.GetDistanceCell(carrier, target).Map(dist => dist <= Range);
        }
    }

    public class MidGrenade : GrenadeItem
    {
		public MidGrenade(ItemData data) : base(data)
		{
		}
    }

    public class HeavyGrenade : GrenadeItem
    {
		public HeavyGrenade(ItemData data) : base(data)
		{
		}
    }

    public class SmallGrenade : GrenadeItem
    {
		public SmallGrenade(ItemData data) : base(data)
		{
		}
    }
}
