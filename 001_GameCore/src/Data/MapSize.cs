using System;
using GameCore.Tools;

namespace GameCore.Data
{
    /// <summary>
    /// The playable rectangle of a map in scene coordinates: left and right bound x, top and
    /// bottom bound the scene's z. A map point's y is the scene's -z.
    /// </summary>
    [Serializable]
    public class MapSize
    {
        public float left;
        public float right;
        public float top;
        public float bottom;

        public Point GetRandomPoint(GameRandom random)
        {
            return new Point(random.GetRandomFromRange(left, right), -random.GetRandomFromRange(bottom, top));
        }
    }
}
