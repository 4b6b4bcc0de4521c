namespace GameCore.Common.Game.Movement
{
    /// <summary>
    /// How a pathfinder builds a path between two points: Simple goes from the start to the end;
    /// the escape kinds lead away from the end point (the danger), EscapeStrong further than
    /// EscapeSimple.
    /// </summary>
    public enum PathType
    {
        Simple,
        EscapeSimple,
        EscapeStrong,
    }
}
