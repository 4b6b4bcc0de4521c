namespace GameCore.Common.Game
{
    /// <summary>
    /// Disguises the player (the ancient mask): items that look for the player skip a stealthy one.
    /// </summary>
    public interface IStealthProperty : IPropertyCarrier
    {
    }
}
