/*
 * A move-speed effect that differs only by reporting EffectType.Slow.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public class SlowEffect : MoveSpeedEffect
    {
        public override EffectType effectType
        {
            get { return EffectType.Slow; }
        }
    }
}
