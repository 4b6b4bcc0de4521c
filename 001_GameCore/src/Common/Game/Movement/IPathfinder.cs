using System;
using System.Collections.Generic;
using GameCore.Data;

namespace GameCore.Common.Game.Movement
{
    /// <summary>
    /// Builds a path request between two points and resolves it into waypoints through the callback.
    /// </summary>
    public interface IPathfinder
    {
        BasePath ConstructPath(Point from, Point to, PathType type);

        void FindPath(PlayerObject player, BasePath path, Action<List<Point>> callback);
    }
}
