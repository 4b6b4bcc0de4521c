/*
 * Accepts every requested movement unchanged and ignores the player, time step, apply flag and
 * controller; PlayerMovement starts with this validator.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Movement
{
    public class BaseMovementValidator : IMovementValidator
    {
        public Point ValidateMovement(PlayerObject player, Point movement, float deltaTime, bool apply)
        {
            return movement;
        }

        public Point ValidateMovement(PlayerObject player, Point movement, float deltaTime, bool apply, ref object controller)
        {
            return movement;
        }
    }
}
