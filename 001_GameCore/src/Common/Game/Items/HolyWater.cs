/*
 * Defines holy water, which starts an effect on the target that receives the item's speed value
 * for the item's duration. A target is valid only when it is within range of the carrier, not
 * already under the effect and not stealthed. Each of these checks is a reactive cell that follows
 * changes in effects, stealth and distance.
 */
using System;
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using ZergRush.ReactiveCore;

namespace GameCore.Common.Game.Items
{
    public class HolyWater : BaseItem
    {
        public float speed;
        public override bool OverridesTargetValidation
        {
            get { return true; }
        }
        public override bool OverridesAvailableDistance { get { return true; } }
        public override ItemGroupTypes CooldownGroup { get { return ItemGroupTypes.Survivor_HolyWater; } }

        public virtual float Range => 5f;
        public HolyWater(ItemData data) : base(data)
        {
        }

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseHolyWaterAbility>();
        }

        protected override void ApplyInternal(PlayerObject target)
        {
            // Unlike the heal, repair and unlock items, the value is passed as a float with no
            // truncation.
            target.PlayerEffects.StartEffect<HolyWaterEffect>(effect => effect.speed.value = speed, duration);
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            var player = (PlayerObject) target;
            return player.PlayerEffects.GetEffect<HolyWaterEffect>().active.Map(act => !act).Merge(
                player.PlayerProperties.stealth, (prev, stealth) => prev && !stealth);
        }
        
        protected override ICell<bool> CreateAvailableDistanceValidationInternal(GameInstance carrier, GameInstance target)
        {
            // Inclusive bound: a distance of exactly Range passes.
            return carrier.level.LevelDistances.GetDistanceCell(carrier, target).Map(dist => dist <= Range);
        }
    }
}
