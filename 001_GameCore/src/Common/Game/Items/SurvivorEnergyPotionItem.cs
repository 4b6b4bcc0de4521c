/*
 * Defines energy potions that start a speed effect on the target for the item's duration, passing
 * speedModifier as a float. They are valid only while that effect is inactive. EnergyDrink and
 * Stimulator add nothing beyond their item data, so both share one cooldown group and one effect.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using ZergRush.ReactiveCore;

namespace GameCore.Common.Game.Items
{
    public class SurvivorEnergyPotionItem : BaseItem
    {
        public float speedModifier;
        
        public override bool OverridesTargetValidation
        {
            get { return true; }
        }
        public override ItemGroupTypes CooldownGroup { get { return ItemGroupTypes.Survivor_Stimulator; } }
        public float DistanceToManiac {get{return 5f;}}

        public SurvivorEnergyPotionItem(ItemData data) : base(data)
		{
		}

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseEnergyDrinkAbility>();
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            // Both subclasses check the same effect, so a running energy drink also makes a
            // stimulator invalid, and the reverse.
            return ((PlayerObject) target).PlayerEffects.GetEffect<EnergyDrinkEffect>().active.Map(act => !act);
        }

        protected override void ApplyInternal(PlayerObject target)
        {
            target.PlayerEffects.StartEffect<EnergyDrinkEffect>(ef => ef.speed.value = speedModifier, duration);
        }
    }

    public class EnergyDrink : SurvivorEnergyPotionItem
    {
        public EnergyDrink(ItemData data) : base(data)
        {
        }
    }

    public class Stimulator : SurvivorEnergyPotionItem
    {
        public Stimulator(ItemData data) : base(data)
        {
        }
    }
}
