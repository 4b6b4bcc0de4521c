namespace GameCore.Data
{
    /// <summary>
    /// Item slots keyed by slot id.
    /// </summary>
    public interface IInventory : IDictionary<IItemSlot>
    {
        IItemSlot GetFirstEmptySlot();
    }
}
