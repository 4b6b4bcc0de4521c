namespace GameCore.Common.Game
{
    /// <summary>
    /// Makes the player invisible to others.
    /// </summary>
    public interface IInvisibilityProperty : IPropertyCarrier
    {
    }
}
