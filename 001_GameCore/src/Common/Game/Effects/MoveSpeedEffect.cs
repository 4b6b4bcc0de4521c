/*
 * Base for effects that change movement: one synced speed value serves as the modifier for both
 * survivor and maniac speed, and null is returned for anything else. Subclasses override
 * GetPropertyModifier to supply a different source.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public abstract class MoveSpeedEffect : BaseEffect, IPropertyModifierProperty, IPropertyCarrier
    {
        [StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<float> speed = new GameInstanceState<float>();

        public override void Dispose()
        {
            if (Disposed) return;
            speed.Dispose();
            speed = null;
            base.Dispose();
        }

        public virtual ICell<float> GetPropertyModifier(CharacterPropertyEnum property)
        {
            switch (property)
            {
                case CharacterPropertyEnum.Survivor_speed: return speed;
                case CharacterPropertyEnum.Maniac_speed: return speed;
                default: return null;
            }
        }
    }
}
