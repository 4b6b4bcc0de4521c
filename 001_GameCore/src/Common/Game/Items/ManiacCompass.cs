/*
 * Item that, when applied on the server, starts ShowSurvivorEffect for the item's duration on the
 * player passed to Apply. Its cooldown runs through the Maniac_Compass group.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.Items
{
    public class ManiacCompass : BaseItem
    {
        public override bool OverridesTargetValidation
        {
            get { return true; }
        }

        public override ItemGroupTypes CooldownGroup
        {
            get { return ItemGroupTypes.Maniac_Compass; }
        }

        public ManiacCompass(ItemData data) : base(data)
        {
        }

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseManiacCompassAbility>();
        }

        protected override void ApplyInternal(PlayerObject target)
        {
            target.PlayerEffects.StartEffect<ShowSurvivorEffect>(duration);
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            // The check negates the effect's active flag, so a target already showing survivors
            // cannot be chosen again until that effect ends.
            return ((PlayerObject) target).PlayerEffects.GetEffect<ShowSurvivorEffect>().active.Map(act => !act);
        }
    }
}
