/*
 * Defines the compass, which starts the effect that shows the maniac to the target for the item's
 * duration. It is valid only while that effect is not already active.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using ZergRush.ReactiveCore;

namespace GameCore.Common.Game.Items
{
    public class SurvivorCompass : BaseItem
    {
        public override bool OverridesTargetValidation
        {
            get { return true; }
        }
        public override ItemGroupTypes CooldownGroup => ItemGroupTypes.Survivor_Compass;

        public SurvivorCompass(ItemData data) : base(data)
		{
		}

        protected override void ApplyInternal(PlayerObject target)
        {
            // No initializer is passed, so only the duration from the item data reaches the
            // effect.
            target.PlayerEffects.StartEffect<ShowManiacEffect>(duration);
        }

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseSurvivorCompassAbility>();
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            return ((PlayerObject) target).PlayerEffects.GetEffect<ShowManiacEffect>().active.Map(act => !act);
        }
    }
}
