/*
 * Stimulator potions use an abstract base that fixes the Maniac_Stimulator cooldown group and the
 * stimulator ability, and holds a shared strength bonus. Each subclass starts its own effect for
 * the item's duration, setting the effect's values through an initializer passed to StartEffect.
 * Fury and madness each check only their own effect, so a target under fury can still be given
 * madness, although triggering either potion cools down both.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.Items
{
    public abstract class ManiacPotionItem : BaseItem
    {
        public float strengthBonus;

        public override bool OverridesTargetValidation => true;

        public override ItemGroupTypes CooldownGroup => ItemGroupTypes.Maniac_Stimulator;

        public ManiacPotionItem(ItemData data) : base(data)
        {
        }

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseManiacStimulatorAbility>();
        }
    }

    public class FuryPotion : ManiacPotionItem
    {
        public float speedBonus;

        public FuryPotion(ItemData data) : base(data)
        {
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            return ((PlayerObject) target).PlayerEffects.GetEffect<Effects.FuryEffect>().active.Map(act => !act);
        }

        protected override void ApplyInternal(PlayerObject target)
        {
            target.PlayerEffects.StartEffect<Effects.FuryEffect>(
                ef =>
                {
                    // Both float bonuses are truncated toward zero by the int cast, so 2.9 becomes
                    // 2 and -1.5 becomes -1.
                    ef.strengthBonus.value = (int)strengthBonus;
                    ef.speedBonus.value = (int)speedBonus;
                }, duration);
        }
    }

    public class MadnessPotion : ManiacPotionItem
    {
        public float speedModifier;

        public MadnessPotion(ItemData data) : base(data)
        {
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            return ((PlayerObject) target).PlayerEffects.GetEffect<Effects.MadnessEffect>().active.Map(act => !act);
        }

        protected override void ApplyInternal(PlayerObject target)
        {
            target.PlayerEffects.StartEffect<Effects.MadnessEffect>(
                ef =>
                {
                    ef.strengthBonus.value = (int) strengthBonus;
                    // Unlike the strength bonus, speedModifier is passed to the effect as a float,
                    // with no rounding.
                    ef.speedModifier.value = speedModifier;
                }, duration);
        }
    }
}
