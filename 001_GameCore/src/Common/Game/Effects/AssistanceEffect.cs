/*
 * A movement-speed effect that adds only its own effect type.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public class AssistanceEffect : MoveSpeedEffect
    {
        public override EffectType effectType => EffectType.Assistance;
    }
}
