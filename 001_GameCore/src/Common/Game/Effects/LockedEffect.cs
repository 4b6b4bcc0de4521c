/*
 * Stun variant that reports the Locked player state and keeps movement denied through StunEffect.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public class LockedEffect : StunEffect, IStateProperty
    {
        public ICell<PlayerState> State { get { return StaticCell<PlayerState>.Intern(GameCore.Data.PlayerState.Locked); } }

        public override EffectType effectType => EffectType.Locked;
    }
}
