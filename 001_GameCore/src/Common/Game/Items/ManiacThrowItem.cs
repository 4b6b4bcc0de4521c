/*
 * Thrown items use an abstract base that turns on both the target and distance overrides, puts
 * every throw in the Maniac_ThrowingWeapon cooldown group and limits reach to Range. Three
 * concrete throws each add their own effect and target check. BaseItem caches the distance cell
 * for each item type, carrier and target. The stone slows its target, the knife wounds first and
 * stuns on a later hit, and the spear can wound and stun with one hit.
 */
using System;
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.Items
{
    public abstract class ManiacThrowItem : BaseItem
    {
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
            get { return ItemGroupTypes.Maniac_ThrowingWeapon; }
        }

        public virtual float Range
        {
            // Default reach is 5, in the units returned by LevelDistances. Subclasses may override
            // this value.
            get { return 5; }
        }

        public ManiacThrowItem(ItemData data) : base(data)
        {
        }

        protected override ICell<bool> CreateAvailableDistanceValidationInternal(GameInstance carrier, GameInstance target)
        {
            // The bound is inclusive: with a Range of 5, a distance of 5 passes and a distance of
            // 5.01 fails.
            return carrier
                .level.LevelDistances.GetDistanceCell(carrier, target)
                .Map(dist => dist <= Range);
        }
    }

    public class Stone : ManiacThrowItem
    {
        public float speedModifier;

        public Stone(ItemData data) : base(data)
        {
        }

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseStoneAbility>();
        }

        protected override void ApplyInternal(PlayerObject target)
        {
            // The initializer copies speedModifier into the slow effect's speed cell, and the
            // effect runs for the item's duration.
            target.PlayerEffects.StartEffect<Effects.SlowEffect>(
                effect => effect.speed.value = speedModifier, duration);
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            var player = (PlayerObject) target;
            // A stone is valid only against a target that is not already slowed and is in the
            // Normal, Adrenaline or Wounded state. For example, a Wounded player who is not slowed
            // passes, while a slowed one fails.
            return player.PlayerEffects.GetEffect<Effects.SlowEffect>().active
                .Merge(
                    player.state,
                    (ef, state) => !ef &&
                           (state == PlayerState.Normal ||
                            state == PlayerState.Adrenaline ||
                            state == PlayerState.Wounded));
        }
    }

    public class ThrowingKnife : ManiacThrowItem
    {
        public ThrowingKnife(ItemData data) : base(data)
        {
        }

        protected override void ApplyInternal(PlayerObject target)
        {
            // The knife escalates one step per hit: an unwounded target becomes wounded, an
            // already wounded one is stunned, and a target with both effects is left unchanged.
            if (!target.PlayerEffects.HasEffect<Effects.WoundedEffect>())
            {
                target.PlayerEffects.StartEffect<Effects.WoundedEffect>();
            }
            else if (!target.PlayerEffects.HasEffect<Effects.StunnedEffect>())
            {
                target.PlayerEffects.StartEffect<Effects.StunnedEffect>();
            }
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            var player = (PlayerObject) target;
            return player.state.Map(state => state == PlayerState.Normal || state == PlayerState.Adrenaline ||
                                             state == PlayerState.Wounded);
        }

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseThrowingKnifeAbility>();
        }
    }

    public class Spear : ManiacThrowItem
    {
        public Spear(ItemData data) : base(data)
        {
        }

        protected override void ApplyInternal(PlayerObject target)
        {
            // The two checks run independently, so a fresh target is both wounded and stunned in
            // one throw, while an already wounded one is only stunned.
            if (!target.PlayerEffects.HasEffect<Effects.WoundedEffect>())
            {
                target.PlayerEffects.StartEffect<Effects.WoundedEffect>();
            }

            if (!target.PlayerEffects.HasEffect<Effects.StunnedEffect>())
            {
                target.PlayerEffects.StartEffect<Effects.StunnedEffect>();
            }
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            var player = (PlayerObject) target;
            return player.state.Map(state => state == PlayerState.Normal || state == PlayerState.Adrenaline ||
                                             state == PlayerState.Wounded);
        }

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseSpearAbility>();
        }
    }
}
