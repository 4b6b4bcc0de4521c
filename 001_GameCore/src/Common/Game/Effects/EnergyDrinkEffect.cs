/*
 * A move-speed effect that differs only by reporting EffectType.EnergyDrink.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public class EnergyDrinkEffect : MoveSpeedEffect
    {
        public override EffectType effectType
        {
            get { return EffectType.EnergyDrink; }
        }
    }
}
