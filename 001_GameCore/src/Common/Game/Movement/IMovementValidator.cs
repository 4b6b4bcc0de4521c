using GameCore.Data;

namespace GameCore.Common.Game.Movement
{
    /// <summary>
    /// Returns the part of a requested movement the player can actually make. The overload with
    /// controller lets the implementation keep its own per-player object there.
    /// </summary>
    public interface IMovementValidator
    {
        Point ValidateMovement(PlayerObject player, Point movement, float deltaTime, bool apply);

        Point ValidateMovement(PlayerObject player, Point movement, float deltaTime, bool apply, ref object controller);
    }
}
