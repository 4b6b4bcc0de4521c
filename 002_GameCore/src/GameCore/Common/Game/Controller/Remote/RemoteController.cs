/*
 * Used for characters without local input; it adds nothing at init, so MoveController supplies all
 * behaviour.
 */
using GameCore.Data;
using UnityEngine;
using GameCore.Common.Game.Movement;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.Controller.Remote
{
    public class RemoteController : MoveController
    {
        protected override void AfterInit()
        {
        }
    }
}
