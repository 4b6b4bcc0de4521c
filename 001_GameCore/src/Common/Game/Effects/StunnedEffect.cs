/*
 * Stun effect that also reports the Stunned player state.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public class StunnedEffect : StunEffect, IStateProperty
    {
        public ICell<PlayerState> State { get { return StaticCell<PlayerState>.Intern(GameCore.Data.PlayerState.Stunned); } }
    }
}
