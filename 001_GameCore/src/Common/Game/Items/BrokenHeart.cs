/*
 * Item that, when applied on the server, starts BrokenHeartEffect on its target for the item's
 * duration. Its cooldown runs through the Maniac_Heart group on the carrier.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.MapObjects;

namespace GameCore.Common.Game.Items
{
    public class BrokenHeart : BaseItem
    {
        public override bool OverridesTargetValidation
        {
            get { return true; }
        }

        public override ItemGroupTypes CooldownGroup
        {
            get { return ItemGroupTypes.Maniac_Heart; }
        }

        public BrokenHeart(ItemData data) : base(data)
        {
        }

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseBrokenHeartAbility>();
        }

        protected override void ApplyInternal(PlayerObject target)
        {
            target.PlayerEffects.StartEffect<BrokenHeartEffect>(duration);
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            // The target passes only while its BrokenHeartEffect is inactive. The cast throws if
            // the target is not a PlayerObject, and BaseItem caches the resulting cell for each
            // item type and target.
            return ((PlayerObject) target).PlayerEffects.GetEffect<BrokenHeartEffect>().active.Map(act => !act);
        }
    }
}
