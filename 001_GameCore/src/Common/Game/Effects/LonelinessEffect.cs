/*
 * Applies one synced value, fixed at construction, as the modifier for both gate opening and
 * repair; movement and every other property get none.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public class LonelinessEffect : BaseEffect, IPropertyModifierProperty
    {
        [StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<float> speedUp = new GameInstanceState<float>();

        public override EffectType effectType => EffectType.Loneliness;


        public LonelinessEffect(float speed)
        {
            // Example: new LonelinessEffect(0.25) makes both the open-gate and repair properties
            // receive a cell holding 0.25.
            speedUp.value = speed;
        }

        public override void Dispose()
        {
            if (Disposed) return;
            speedUp.Dispose();
            speedUp = null;
            base.Dispose();
        }

        public ICell<float> GetPropertyModifier(CharacterPropertyEnum property)
        {
            switch (property)
            {
                case CharacterPropertyEnum.Survivor_open_gate: return speedUp;
                case CharacterPropertyEnum.Survivor_repair: return speedUp;
                default: return null;
            }
        }
    }
}
