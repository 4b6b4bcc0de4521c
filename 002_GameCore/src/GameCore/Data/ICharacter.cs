namespace GameCore.Data
{
    /// <summary>
    /// A character of the profile: progress cells, its config, role and own inventory.
    /// </summary>
    public interface ICharacter : IElement
    {
        ICell<int> Level { get; }
        ICell<int> Exp { get; }
        ICell<int> Rank { get; }
        ICell<int> SkillLevel { get; }
        ICell<int> Slots { get; }
        ICell<bool> Unlocked { get; }
        CharacterData Config { get; }
        Role Role { get; }
        IInventory Inventory { get; }
    }
}
