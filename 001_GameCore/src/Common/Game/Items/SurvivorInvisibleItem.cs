/*
 * Defines invisibility potions that start an invisibility effect on the target for the item's
 * duration. They are valid only while that effect is not already running. The small and regular
 * potions share all behaviour and differ only in their item data.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using ZergRush.ReactiveCore;

namespace GameCore.Common.Game.Items
{
    public class SurvivorInvisibleItem : BaseItem
    {
        public override bool OverridesTargetValidation
        {
            get { return true; }
        }
        public override ItemGroupTypes CooldownGroup { get { return ItemGroupTypes.Survivor_Invisibility; } }
        public float DistanceToManiac { get { return 5f; } }

        public SurvivorInvisibleItem(ItemData data) : base(data)
		{
		}

        protected override void ApplyInternal(PlayerObject target)
        {
            // No initializer is passed, so what the data can vary here is the duration copied in
            // by the factory.
            target.PlayerEffects.StartEffect<InvisibilityEffect>(duration);
        }

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseInvisiblePotionAbility>();
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            return ((PlayerObject) target).PlayerEffects.GetEffect<InvisibilityEffect>().active.Map(act => !act);
        }
    }

    public class InvisiblePotionSmall : SurvivorInvisibleItem
    {
        public InvisiblePotionSmall(ItemData data) : base(data)
        {
        }
    }

    public class InvisiblePotion : SurvivorInvisibleItem
    {
        public InvisiblePotion(ItemData data) : base(data)
        {
        }
    }
}
