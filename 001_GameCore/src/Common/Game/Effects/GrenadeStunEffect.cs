/*
 * A stun effect that also reports the carrier's state as Stunned through a constant cell from
 * StaticCell.Intern.
 */
using GameCore.Data;
using GameCore.Tools;
using UnityEngine;

namespace GameCore.Common.Game.Effects
{
    public class GrenadeStunEffect : StunEffect, IStateProperty
    {
        public ICell<PlayerState> State
        {
            get { return StaticCell<PlayerState>.Intern(PlayerState.Stunned); }
        }
    }
}
