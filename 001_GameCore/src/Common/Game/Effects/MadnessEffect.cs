/*
 * Supplies a synced float speed modifier for both survivor and maniac speed, and a synced integer
 * strength bonus for the ManiacStrength attribute. Anything else gets null. GetPropertyModifier is
 * virtual, so a subclass can map further properties.
 */
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Effects
{
    public class MadnessEffect : BaseEffect, IPropertyModifierProperty, IAttributeBonusProperty
    {
        [StateTarget(StateTargetTypes.All)]
        public GameInstanceState<float> speedModifier = new GameInstanceState<float>();

        [StateTarget(StateTargetTypes.All)]
        public GameInstanceState<int> strengthBonus = new GameInstanceState<int>();

        public override EffectType effectType
        {
            get { return EffectType.Madness; }
        }

        public virtual ICell<float> GetPropertyModifier(CharacterPropertyEnum property)
        {
            switch (property)
            {
                // Survivor_speed and Maniac_speed share one cell, so the same modifier applies
                // whichever side carries the effect.
                case CharacterPropertyEnum.Survivor_speed:
                case CharacterPropertyEnum.Maniac_speed:
                    return speedModifier;
            }
            return null;
        }

        public ICell<int> GetAttributeBonus(CharacterAttributeEnum attribute)
        {
            switch (attribute)
            {
                case CharacterAttributeEnum.ManiacStrength:
                    return strengthBonus;
            }
            return null;
        }

        public override void Dispose()
        {
            if (Disposed) return;
            // Both cells are released before base.Dispose, and the Disposed guard turns any later
            // call into an early return.
            speedModifier.DisposeSafe(ref speedModifier);
            strengthBonus.DisposeSafe(ref strengthBonus);
            base.Dispose();
        }
    }
}
