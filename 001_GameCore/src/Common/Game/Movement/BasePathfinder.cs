using System;
using System.Collections.Generic;
using GameCore.Data;

namespace GameCore.Common.Game.Movement
{
    /// <summary>
    /// Returns a single-point path straight to the destination, or for the escape kinds straight
    /// away from it, kept on the level's map, and calls back synchronously.
    /// </summary>
    public class BasePathfinder : IPathfinder
    {
        /// <summary>
        /// An escape path leads to the mirror image of the danger through the start.
        /// </summary>
        public BasePath ConstructPath(Point from, Point to, PathType type)
        {
            return new BasePath(from, type == PathType.Simple ? to : from + (from - to));
        }

        public void FindPath(PlayerObject player, BasePath path, System.Action<List<Point>> callback)
        {
            var map = player.level._mapSize;
            callback(new List<Point>{new Point(Math.Min(Math.Max(path.To.x, map.left), map.right), Math.Min(Math.Max(path.To.y, -map.top), -map.bottom))});
        }
    }

    public struct BasePath
    {
        private Point _from;
        private Point _to;
        private object _path;

        public Point From
        {
            get { return _from; }
        }

        public Point To
        {
            get { return _to; }
        }

        public object Path
        {
            get { return _path; }
        }

        public BasePath(Point from, Point to, object path = null)
        {
            _from = from;
            _to = to;
            _path = path;
        }
		
		/// <summary>
		/// Both endpoints are empty here, so To yields Point.Empty in the base pathfinder.
		/// </summary>
		public BasePath(object path)
		{
			_from = Point.Empty;
			_to = Point.Empty;
			_path = path;
		}
    }
}
