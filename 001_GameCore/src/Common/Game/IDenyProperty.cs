namespace GameCore.Common.Game
{
    /// <summary>
    /// Forbids the action named by TAction (a tag interface) while Deny is true.
    /// </summary>
    public interface IDenyProperty<TAction> : IPropertyCarrier
    {
        ICell<bool> Deny { get; }
    }
}
