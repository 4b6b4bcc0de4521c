/*
 * Item that, when applied on the server, starts AncientMaskEffect on its target for the item's
 * duration. Its use is gated by the Maniac_Mask cooldown group, and its ability is taken from the
 * carrier's abilities.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.Items
{
    public class AncientMask : BaseItem
    {
        public override bool OverridesTargetValidation
        {
            get { return true; }
        }

        public override ItemGroupTypes CooldownGroup
        {
            get { return ItemGroupTypes.Maniac_Mask; }
        }

        public AncientMask(ItemData data) : base(data)
        {
        }

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseAncientMaskAbility>();
        }

        protected override void ApplyInternal(PlayerObject target)
        {
            target.PlayerEffects.StartEffect<AncientMaskEffect>(duration);
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            // BaseItem builds this cell once for each item type and target and then caches it. It
            // reads true only while the target has no active mask effect, so a target already
            // wearing the mask is rejected.
            return ((PlayerObject) target).PlayerEffects.GetEffect<AncientMaskEffect>().active.Map(act => !act);
        }
    }
}
