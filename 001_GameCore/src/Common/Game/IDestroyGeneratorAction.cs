namespace GameCore.Common.Game
{
    /// <summary>
    /// Action tag for the allow, deny and chance properties: destroying a repaired generator (DestroyGenerator).
    /// </summary>
    public interface IDestroyGeneratorAction
    {
    }
}
