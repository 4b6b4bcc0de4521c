using System;

namespace GameCore.Data
{
    /// <summary>
    /// A position or direction on the map plane. The client shows it at world (x, height, -y), so
    /// angles follow the maths convention: 0 degrees points along +x and 90 along +y, and the view
    /// turns a rotation into a yaw by adding 90.
    /// Empty means "no point": both coordinates are NaN, so it never equals a real position, and
    /// default(Point) is the origin, not Empty.
    /// On the wire a coordinate is a fixed-point number in hundredths of a unit: an int in a
    /// MoveDelta and four bytes in a state.
    /// </summary>
    [Serializable]
    public struct Point : IEquatable<Point>
    {
        private const float SerializationScale = 100f;

        public static readonly Point Empty = new Point(float.NaN, float.NaN);

        public float x;
        public float y;

        public Point(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public bool empty => float.IsNaN(x) || float.IsNaN(y);

        public float Length()
        {
            return (float) Math.Sqrt(x * x + y * y);
        }

        public float Distance(Point other)
        {
            return (this - other).Length();
        }

        /// <summary>
        /// Angle in degrees of the vector from this point to target, in -180 to 180.
        /// </summary>
        public float Direction(Point target)
        {
            return (target - this).Direction();
        }

        /// <summary>
        /// Angle in degrees of this vector, in -180 to 180; the zero vector gives 0.
        /// </summary>
        public float Direction()
        {
            return (float) (Math.Atan2(y, x) * 180.0 / Math.PI);
        }

        /// <summary>
        /// The same vector shortened to at most max; shorter vectors are returned unchanged.
        /// </summary>
        public Point Limit(float max)
        {
            var length = Length();
            if (length <= max || length <= 0) return this;
            return (max / length) * this;
        }

        /// <summary>
        /// Scales this vector in place to the given length; the zero vector stays zero.
        /// </summary>
        public void SetLength(float length)
        {
            var current = Length();
            if (current <= 0) return;
            x = x / current * length;
            y = y / current * length;
        }

        /// <summary>
        /// This vector turned by angle degrees, counter-clockwise in map coordinates.
        /// </summary>
        public Point Rotate(float angle)
        {
            var rad = angle * Math.PI / 180.0;
            var cos = Math.Cos(rad);
            var sin = Math.Sin(rad);
            return new Point((float) (x * cos - y * sin), (float) (x * sin + y * cos));
        }

        /// <summary>
        /// Unit vector pointing at angle degrees; the inverse of Direction.
        /// </summary>
        public static Point FromAngle(float angle)
        {
            var rad = angle * Math.PI / 180.0;
            return new Point((float) Math.Cos(rad), (float) Math.Sin(rad));
        }

        /// <summary>
        /// Straight-line blend from a to b; t is clamped to 0..1.
        /// </summary>
        public static Point Lerp(Point a, Point b, float t)
        {
            if (t < 0) t = 0;
            if (t > 1) t = 1;
            return a + t * (b - a);
        }

        public static Point operator +(Point a, Point b)
        {
            return new Point(a.x + b.x, a.y + b.y);
        }

        public static Point operator -(Point a, Point b)
        {
            return new Point(a.x - b.x, a.y - b.y);
        }

        public static Point operator *(float k, Point a)
        {
            return new Point(k * a.x, k * a.y);
        }

        public static Point operator *(Point a, float k)
        {
            return new Point(k * a.x, k * a.y);
        }

        public static bool operator ==(Point a, Point b)
        {
            return a.Equals(b);
        }

        public static bool operator !=(Point a, Point b)
        {
            return !a.Equals(b);
        }

        /// <summary>
        /// Exact comparison; Empty equals Empty.
        /// </summary>
        public bool Equals(Point other)
        {
            return x.Equals(other.x) && y.Equals(other.y);
        }

        public override bool Equals(object obj)
        {
            return obj is Point && Equals((Point) obj);
        }

        public override int GetHashCode()
        {
            return x.GetHashCode() * 397 ^ y.GetHashCode();
        }

        public override string ToString()
        {
            return empty ? "(empty)" : string.Format("({0:F2}, {1:F2})", x, y);
        }

        #region Serialization

        public int SerializeX()
        {
            return ToFixed(x);
        }

        public int SerializeY()
        {
            return ToFixed(y);
        }

        public void Serialize(MoveInput.Types.MoveDelta delta)
        {
            delta.X = SerializeX();
            delta.Y = SerializeY();
        }

        public static float Deserialize(int value)
        {
            return value / SerializationScale;
        }

        public static Point Deserialize(MoveInput.Types.MoveDelta delta)
        {
            return new Point(Deserialize(delta.X), Deserialize(delta.Y));
        }

        /// <summary>
        /// One coordinate as four little-endian bytes holding the value in hundredths.
        /// </summary>
        public static byte[] SerializeFloat(float value)
        {
            return BitConverter.GetBytes(ToFixed(value));
        }

        /// <summary>
        /// Reads four bytes at offset; newOffset is the position after them.
        /// </summary>
        public static float DeserializeFloat(byte[] data, out int newOffset, int offset = 0)
        {
            newOffset = offset + 4;
            return Deserialize(BitConverter.ToInt32(data, offset));
        }

        private static int ToFixed(float value)
        {
            return (int) Math.Round(value * SerializationScale);
        }

        #endregion
    }
}
