namespace GameCore.Data
{
    /// <summary>
    /// A point of the local player's path waiting to be confirmed by the server, under the id of
    /// the input that carried it.
    /// </summary>
    public class MovePosition
    {
        public uint id;
        public Point position;
    }
}
