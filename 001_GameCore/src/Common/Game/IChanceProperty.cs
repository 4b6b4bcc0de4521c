namespace GameCore.Common.Game
{
    /// <summary>
    /// Gives a chance for the action named by TAction (a tag interface).
    /// </summary>
    public interface IChanceProperty<TAction> : IPropertyCarrier
    {
        ICell<float> Chance { get; }
    }
}
