/*
 * A move-speed effect reported as EffectType.HolyWater and marked with ISilenceProperty.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public class HolyWaterEffect : MoveSpeedEffect, ISilenceProperty
    {
        public override EffectType effectType
        {
            get { return EffectType.HolyWater; }
        }
    }
}
