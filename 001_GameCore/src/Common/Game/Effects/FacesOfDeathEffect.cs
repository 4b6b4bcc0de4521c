/*
 * Exposes one synced float cell as the bonus for the Survivor_death_time property and returns null
 * for every other property. Nothing in this class writes the value, so it keeps its initial value
 * unless it is set from outside. Dispose releases the cell before the base cleanup.
 */
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Effects
{
    public class FacesOfDeathEffect : BaseEffect, IPropertyBonusProperty
    {
        [StateTarget(StateTargetTypes.All)]
        public Cell<float> deathTimeDelta = new Cell<float>();

        public override EffectType effectType { get { return EffectType.Fear; } }

        public ICell<float> GetPropertyBonus(CharacterPropertyEnum property)
        {
            switch (property)
            {
                case CharacterPropertyEnum.Survivor_death_time:
                    return deathTimeDelta;
            }
            return null;
        }

        public override void Dispose()
        {
            if (Disposed) return;
            deathTimeDelta.DisposeSafe(ref deathTimeDelta);
            base.Dispose();
        }
    }
}
