/*
 * Defines the lockpick. It starts an unlock effect on the target for the item's duration, passing
 * the configured unlock bonus truncated to an integer.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using ZergRush.ReactiveCore;

namespace GameCore.Common.Game.Items
{
    public class Lockpick : BaseItem
    {
        public float unlockBonus;
        public override bool OverridesTargetValidation
        {
            get { return true; }
        }
        public override ItemGroupTypes CooldownGroup { get { return ItemGroupTypes.Survivor_UnlockItem; } }

        public Lockpick(ItemData data) : base(data)
		{
		}

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseUnlockItemAbility>();
        }

        protected override void ApplyInternal(PlayerObject target)
        {
            target.PlayerEffects.StartEffect<UnlockItemEffect>(ef => ef.unlockBonus.value = (int) unlockBonus, duration);
        }

        protected override ICell<bool> CreateTargetValidation(GameInstance target)
        {
            // Valid only while the target's unlock effect is inactive; the cell turns false as
            // soon as that effect becomes active.
            return ((PlayerObject)target).PlayerEffects.GetEffect<UnlockItemEffect>().active.Map(act => !act);
        }
    }
}
