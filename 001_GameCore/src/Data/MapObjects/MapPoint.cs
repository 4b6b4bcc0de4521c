namespace GameCore.Data.MapObjects
{
    /// <summary>
    /// A bare point of the map wrapped as a game instance, so that logic made for targets (the AI's
    /// moves) can head for it. It is not added to the level.
    /// </summary>
    public class MapPoint : GameInstance
    {
        private Point _point;
        private ICell<Point> _position;

        public static MapPoint Spawn(Point point)
        {
            return new MapPoint {_point = point};
        }

        public override ICell<Point> Position => _position ?? (_position = new Cell<Point>(_point));

        public override Point GetPosition() => _point;
    }
}
