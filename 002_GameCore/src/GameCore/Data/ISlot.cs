namespace GameCore.Data
{
    /// <summary>
    /// A slot holding one element, or null when empty.
    /// </summary>
    public interface ISlot<T>
    {
        ICell<T> Object { get; }
    }
}
