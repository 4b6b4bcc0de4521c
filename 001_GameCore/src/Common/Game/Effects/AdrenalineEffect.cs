/*
 * Speeds a survivor while active: the survivor-speed modifier is the carrier's adrenaline bonus
 * property instead of the inherited speed field, and other properties, maniac speed included, get
 * none.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public class AdrenalineEffect : MoveSpeedEffect
    {
        public override EffectType effectType => EffectType.Adrenaline;

        public override ICell<float> GetPropertyModifier(CharacterPropertyEnum property)
        {
            switch (property)
            {
                case CharacterPropertyEnum.Survivor_speed:
                    return carrier.GetProperty(CharacterPropertyEnum.Survivor_adrenaline_bonus);
                default: return null;
            }
        }
    }
}
