namespace GameCore.Data
{
    /// <summary>
    /// An inventory slot; Character is the owner, or null for a role inventory slot.
    /// </summary>
    public interface IItemSlot : ISlot<IItem>, IElement
    {
        ICharacter Character { get; }
    }
}
