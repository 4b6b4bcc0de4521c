namespace GameCore.Common.Game
{
    /// <summary>
    /// Allows the action named by TAction (a tag interface) while Allow is true.
    /// </summary>
    public interface IAllowProperty<TAction> : IPropertyCarrier
    {
        ICell<bool> Allow { get; }
    }
}
