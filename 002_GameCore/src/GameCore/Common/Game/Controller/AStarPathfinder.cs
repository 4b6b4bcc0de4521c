/*
 * Builds pathfinding requests between 2D points and runs them on the character's Seeker, returning
 * the result as 2D points. ConstructPath only wraps a Pathfinding path object in a BasePath,
 * together with the original from and to. FindPath later starts that stored path, converts the
 * finished vector path into the shared list and passes it to the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.Game.Movement;
using GameCore.Data.MapObjects;


using GameCore.Tools;
using UnityEngine;

namespace GameCore.Common.Game.Controller
{
    public class AStarPathfinder : IPathfinder
    {
        /// <summary>
        /// Reused for every completed path: the callback always receives this same list instance,
        /// and its contents are replaced when the next result arrives.
        /// </summary>
        private List<GameCore.Data.Point> _temp = new List<GameCore.Data.Point>(100);
        public BasePath ConstructPath(GameCore.Data.Point from, GameCore.Data.Point to, PathType type)
        {
            var start = GeomUtils.HeightRaycast(from);
            var end = GeomUtils.HeightRaycast(to);

            Pathfinding.Path p = null;
            // Any PathType other than these three leaves p null, so the BasePath carries no path
            // object.
            switch (type)
            {
                case PathType.Simple:
                    p = Pathfinding.ABPath.Construct(start, end);
                    break;
                //to move away
                case PathType.EscapeStrong:
                    var move_away = Pathfinding.FleePath.Construct(start, end, 20000);
                    move_away.aimStrength = 0.9f;
                    move_away.spread = 8000;
                    p = move_away;
                    break;
                case PathType.EscapeSimple:
                    var move_away2 = Pathfinding.FleePath.Construct(start, end, 15*1000);
                    move_away2.aimStrength = 1f;
                    p = move_away2;
                    break;
            }
            return new BasePath(from, to, p);
        }

        public void FindPath(GameCore.Data.PlayerObject player, BasePath path, Action<List<GameCore.Data.Point>> callback)
        {
            if (player.PathFinder == null)
                player.PathFinder = Level.PathfindingControllers[player.instanceId];

            var seeker = (Seeker)player.PathFinder;

            seeker.StartPath((Pathfinding.Path)path.Path, (result) =>
            {
                _temp.Clear();
                for (int i = 0, len = result.vectorPath.Count; i < len; i++)
                {
                    _temp.Add(result.vectorPath[i].ConvertTopDownTo2D());
                }
                callback(_temp);
            });
        }


}
}
