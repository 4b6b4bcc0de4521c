/*
 * Reports the Escaped player state; built directly on BaseEffect, so unlike the stun variants it
 * does not deny movement.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public class EscapedEffect : BaseEffect, IStateProperty
    {
        public ICell<PlayerState> State
        {
            get { return StaticCell<PlayerState>.Intern(GameCore.Data.PlayerState.Escaped); }
        }

        public override EffectType effectType => EffectType.Escaped;
    }
}
