/*
 * Stun variant that reports the Dead player state while still denying movement through StunEffect.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public class DeadEffect : StunEffect, IStateProperty
    {
        public ICell<PlayerState> State { get { return StaticCell<PlayerState>.Intern(GameCore.Data.PlayerState.Dead); } }
        public override EffectType effectType => EffectType.Dead;
    }
}
