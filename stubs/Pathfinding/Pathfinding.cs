// Stand-in for the A* Pathfinding Project (the parts the client's movement and map objects use): a plain
// stand-in with no navigation graph. A path is the straight line from start to target; a flee path is a
// straight line directly away from the avoided point, as long as asked (searchLength is in A*'s cost
// units, 1000 to a world unit). The nearest node to a point is the point itself, and graph updates
// (walkability around doors, chests, generators) have no graph to change. Paths are ready at once, so
// Seeker.StartPath calls back before it returns.
using System.Collections.Generic;
using Pathfinding;
using UnityEngine;

namespace Pathfinding
{
    public delegate void OnPathDelegate(Path p);

    public abstract class Path
    {
        /// <summary>The path's points in world space, start first.</summary>
        public List<Vector3> vectorPath = new List<Vector3>();

        internal abstract void Calculate();
    }

    /// <summary>A path from a start point to an end point.</summary>
    public class ABPath : Path
    {
        internal Vector3 startPoint;
        internal Vector3 endPoint;

        public static ABPath Construct(Vector3 start, Vector3 end)
        {
            return new ABPath { startPoint = start, endPoint = end };
        }

        internal override void Calculate()
        {
            vectorPath.Clear();
            vectorPath.Add(startPoint);
            vectorPath.Add(endPoint);
        }
    }

    /// <summary>A path that leads away from a point.</summary>
    public class FleePath : Path
    {
        internal Vector3 startPoint;
        internal Vector3 avoidPoint;
        internal int searchLength;
        /// <summary>How strongly the search aims away, and how far it may stray: a straight path has no use for them.</summary>
        public float aimStrength;
        public int spread;

        public static FleePath Construct(Vector3 start, Vector3 avoid, int searchLength)
        {
            return new FleePath { startPoint = start, avoidPoint = avoid, searchLength = searchLength };
        }

        internal override void Calculate()
        {
            // Away on the ground plane; from the avoided point itself any way is away.
            var away = startPoint - avoidPoint;
            away.y = 0f;
            away = away.magnitude > 1e-5f ? away.normalized : Vector3.forward;
            vectorPath.Clear();
            vectorPath.Add(startPoint);
            vectorPath.Add(startPoint + away * (searchLength / 1000f));
        }
    }

    /// <summary>A change to the graph within bounds (here: there is no graph to change).</summary>
    public class GraphUpdateObject
    {
        internal Bounds bounds;
        public bool modifyWalkability;
        public bool setWalkability;

        public GraphUpdateObject(Bounds b)
        {
            bounds = b;
        }
    }

    /// <summary>The node nearest to a point.</summary>
    public struct NNInfo
    {
        public Vector3 position;
    }
}

/// <summary>The pathfinding system of the scene.</summary>
public class AstarPath
{
    public static readonly AstarPath active = new AstarPath();

    public void UpdateGraphs(GraphUpdateObject ob)
    {
    }

    public NNInfo GetNearest(Vector3 position)
    {
        return new NNInfo { position = position };
    }
}

/// <summary>The component that finds paths for its object.</summary>
public class Seeker : MonoBehaviour
{
    public Path StartPath(Path p, OnPathDelegate callback)
    {
        p.Calculate();
        if (callback != null)
            callback(p);
        return p;
    }
}
