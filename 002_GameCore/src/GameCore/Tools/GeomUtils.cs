/*
 * Geometry helpers that bridge the game's 2D Point coordinates and Unity's 3D world. A Point (x,
 * y) maps to world (x, height, -y), and heights come from the nearest node of the active AstarPath
 * graph. The visibility and movement checks lift both ends to a fixed height above that ground. A
 * check passes if a Physics.Raycast along the segment hits nothing in the given layers. The MoveTo
 * overloads advance a position by a fixed step and snap to the target once the step reaches or
 * passes it.
 */
using GameCore.Common.Game;
using GameCore.Data;
using UnityEngine;

namespace GameCore.Tools
{
    public static class GeomUtils
    {
        public static Vector3 Convert2DToTopDown(this Point input, float y = 0f)
        {
            // An empty Point becomes Vector3.zero. Otherwise (3, 4) with y = 2 becomes (3, 2, -4).
            return input.empty ? Vector3.zero : new Vector3(input.x, y, -input.y);
        }

        public static Point ConvertTopDownTo2D(this Vector3 input)
        {
            // Reverses Convert2DToTopDown: it drops the height and negates z back into y.
            return new Point(input.x, -input.z);
        }

        public static Vector3 HeightRaycast(Point position, Point heightOverride = default(Point))
        {
            // Without an override, the nearest graph node's whole position is returned, so x and z
            // can also shift to that node. With an override, position keeps its own x and z and
            // takes only the height of the node nearest heightOverride.
            if (heightOverride == default(Point))
            {
                return AstarPath.active.GetNearest(Convert2DToTopDown(position, 0f)).position;
            }
            var nearestHeight = AstarPath.active.GetNearest(Convert2DToTopDown(heightOverride, 0f)).position;
            var result = Convert2DToTopDown(position);
            result.y = nearestHeight.y;
            return result;

        }

        public static bool MoveRaycast(Point from, Point to)
        {
            return BasicRaycast(from, to, 0.25f, "Walls", "Doors", "Obstacles", "Objects");
        }
        
        public static bool IsTargetVisible(Data.MapObjects.GameInstance player, Data.MapObjects.GameInstance target, float distanceLimit = -1f, params string[] layers)
        {
            // Проверяем что можно сделать голову.
            if (target is PlayerObject)
            {
                // For a player target, only the head-to-head line is tried. A missing head on
                // either side gives false, with no fallback to ground positions.
                var playerHead = AnimationController.GetHead(player);
                var targetHead = AnimationController.GetHead(target);
                return playerHead != null && targetHead != null &&
                       VisibilityRaycast(playerHead.transform.position, targetHead.transform.position, distanceLimit, layers);
            }

            return VisibilityRaycast(player.GetPosition(), target.GetPosition(), distanceLimit, layers);
        }

        public static bool IsTargetVisible(int playerId, int targetId, Common.Game.Level level, LayerMask layerMask, float distanceLimit = -1f)
        {
            // Looks up both ids on the level and uses the LayerMask overload below.
            return IsTargetVisible(level.GetTarget(playerId), level.GetTarget(targetId), layerMask, distanceLimit);
        }

        public static bool IsTargetVisible(Data.MapObjects.GameInstance player, Data.MapObjects.GameInstance target, LayerMask layerMask, float distanceLimit = -1f)
        {
            if (player == null || target == null)
            {
                return false;
            }
            // Проверяем что можно сделать голову.
            if (target is PlayerObject)
            {
                var playerHead = AnimationController.GetHead(player);
                var targetHead = AnimationController.GetHead(target);
                if (playerHead != null && targetHead != null &&
                    VisibilityRaycast(playerHead.transform.position, targetHead.transform.position, layerMask, distanceLimit))
                    return true;
            }

            // Reached when the target is not a player, or when the head line is blocked or
            // unavailable, so a player can still be seen through ground positions.
            return VisibilityRaycast(player.GetPosition(), target.GetPosition(), layerMask, distanceLimit);
        }

        public static bool VisibilityRaycast(Point from, Point to, float distanceLimit = -1f, params string[] layers)
        {
            float distance = from.Distance(to);
            // A distanceLimit of zero or less means no limit. The distance is Point.Distance
            // between the 2D points, and the line is tested 1.5 above the ground at each end.
            return (distanceLimit <= 0f || distance <= distanceLimit) &&
                   BasicRaycast(from, to, 1.5f, layers);
        }
        
        public static bool VisibilityRaycast(Point from, Point to, LayerMask layerMask, float distanceLimit = -1f)
        {
            var distance = from.Distance(to);
            return (distanceLimit <= 0f || distance <= distanceLimit) &&
                   BasicRaycast(from, to, 1.5f, layerMask);
        }

        public static bool VisibilityRaycast(Vector3 from, Vector3 to, float distanceLimit = -1f, params string[] layers)
        {
            float distance = (to - from).magnitude;
            // The Vector3 overloads use the points as given, with no ground-height lookup.
            return (distanceLimit <= 0f || distance <= distanceLimit) && BasicRaycast(from, to, layers);
        }
        
        public static bool VisibilityRaycast(Vector3 from, Vector3 to, LayerMask layerMask, float distanceLimit = -1f)
        {
            var distance = (to - from).magnitude;
            return (distanceLimit <= 0f || distance <= distanceLimit) && BasicRaycast(from, to, layerMask);
        }

        static bool BasicRaycast(Point from, Point to, float height, params string[] layers)
        {
            // With no layers nothing can block, so the line counts as clear.
            if (layers.Length == 0)
            {
                return true;
            }
            // If either point is marked empty, the check fails before any height lookup.
            if (from.empty || to.empty)
            {
                return false;
            }
            Vector3 fromV = HeightRaycast(from) + Vector3.up * height;
            Vector3 toV = HeightRaycast(to) + Vector3.up * height;
            return BasicRaycast(fromV, toV, layers);
        }
        
        static bool BasicRaycast(Point from, Point to, float height, LayerMask layerMask)
        {
            Vector3 fromV = HeightRaycast(from) + Vector3.up * height;
            Vector3 toV = HeightRaycast(to) + Vector3.up * height;
            return BasicRaycast(fromV, toV, layerMask);
        }

        static bool BasicRaycast(Vector3 from, Vector3 to, params string[] layers)
        {
            if (layers.Length == 0)
            {
                return true;
            }
            Vector3 segment = to - from;
            // The ray is cut at the segment's length, so colliders beyond the target are ignored.
            // Any hit before the target returns false.
            return !Physics.Raycast(new Ray(from, segment), segment.magnitude, LayerMask.GetMask(layers));
        }

        static bool BasicRaycast(Vector3 from, Vector3 to, LayerMask layerMask)
        {
            Vector3 segment = to - from;
            return !Physics.Raycast(new Ray(from, segment), segment.magnitude, layerMask);
        }

        public static Point MoveTo(Point @from, Point to, float delta)
        {
            bool targetReached;
            return MoveTo(from, to, delta, out targetReached);
        }

        public static Point MoveTo(Point from, Point to, float delta, out bool reachedTarget)
        {
            // Goes through the Vector2 overload using the Point's x and y.
            var result = MoveTo(new Vector2(from.x, from.y), new Vector2(to.x, to.y), delta, out reachedTarget);
            return new Point(result.x, result.y);
        }

        public static Vector3 MoveTo(Vector3 from, Vector3 to, float delta)
        {
            bool targetReached;
            return MoveTo(from, to, delta, out targetReached);
        }

        public static Vector3 MoveTo(Vector3 from, Vector3 to, float delta, out bool reachedTarget)
        {
            // Equal points return the target at once, which also avoids normalizing a zero vector.
            if (from == to)
            {
                reachedTarget = true;
                return to;
            }

            Vector3 direction = (to - from).normalized;
            // Example: from (0,0,0) to (1,0,0) with delta 0.4, the first step lands at 0.4 and
            // continues. From 0.8 the step lands at 1.2, diff points back, the dot is negative,
            // and the exact target (1,0,0) is returned.
            Vector3 oneIteration = from + direction * delta;
            Vector3 diff = to - oneIteration;

            //если новая нода "перескочила" нужную точку, то закгончить путь
            reachedTarget = oneIteration == to || Vector3.Dot(diff, direction) < 0;
            return reachedTarget ? to : oneIteration;
        }
        
        public static Vector2 MoveTo(Vector2 from, Vector2 to, float delta)
        {
            bool targetReached;
            return MoveTo(from, to, delta, out targetReached);
        }

        public static Vector2 MoveTo(Vector2 from, Vector2 to, float delta, out bool reachedTarget)
        {
            if (from == to)
            {
                reachedTarget = true;
                return to;
            }

            Vector2 direction = (to - from).normalized;
            Vector2 oneIteration = from + direction * delta;
            Vector2 diff = to - oneIteration;

            //если новая нода "перескочила" нужную точку, то закгончить путь
            reachedTarget = oneIteration == to || Vector2.Dot(diff, direction) < 0;
            return reachedTarget ? to : oneIteration;
        }
    }
}
