namespace GameCore.Common.Game
{
    /// <summary>
    /// Action tag for the allow, deny and chance properties: moving.
    /// </summary>
    public interface IMoveAction
    {
    }
}
