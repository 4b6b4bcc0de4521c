/*
 * Two healing-item effects that each expose their synced healBonus as the SurvivorMedicine
 * attribute bonus and no other bonus. Only the full version also allows the self-heal action,
 * through an interned true; the small one grants the bonus alone.
 */
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Effects
{
    public class HealItemEffect : BaseEffect, IAttributeBonusProperty, IAllowProperty<IHealSelfAction>
    {
        [StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<int> healBonus = new GameInstanceState<int>();

        public override EffectType effectType => EffectType.HealItem;

        public ICell<bool> Allow { get { return StaticCell<bool>.Intern(true); } }

        public ICell<int> GetAttributeBonus(CharacterAttributeEnum attribute)
        {
            switch (attribute)
            {
                case CharacterAttributeEnum.SurvivorMedicine: return healBonus;
                // Null means this effect gives no bonus to that attribute.
                default: return null;
            }
        }

        public override void Dispose()
        {
            if (Disposed) return;
            // Disposes the synced bonus and clears the field before the base class disposes its
            // own states.
            healBonus.DisposeSafe(ref healBonus);
            base.Dispose();
        }
    }


    public class HealItemSmallEffect : BaseEffect, IAttributeBonusProperty
    {
        [StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<int> healBonus = new GameInstanceState<int>();

        public override EffectType effectType => EffectType.HealItemSmall;

        public ICell<int> GetAttributeBonus(CharacterAttributeEnum attribute)
        {
            switch (attribute)
            {
                case CharacterAttributeEnum.SurvivorMedicine: return healBonus;
                default: return null;
            }
        }

        public override void Dispose()
        {
            if (Disposed) return;
            healBonus.DisposeSafe(ref healBonus);
            base.Dispose();
        }
    }
}
