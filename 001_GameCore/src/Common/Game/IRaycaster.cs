using GameCore.Data.MapObjects;

namespace GameCore.Common.Game
{
    /// <summary>
    /// Tells what blocks the line of sight from seer to target within distance. The server and the
    /// client each plug in their own implementation.
    /// </summary>
    public interface IRaycaster
    {
        VisibilityBlock Raycast(GameInstance seer, GameInstance target, float distance, bool useRefs = false);
    }
}
