namespace GameCore.Common.Game
{
    /// <summary>
    /// Action tag for the allow, deny and chance properties: screaming from fear.
    /// </summary>
    public interface IFearScreamAction
    {
    }
}
