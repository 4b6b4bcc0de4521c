namespace GameCore.Data
{
    /// <summary>
    /// A profile element (character, item, slot, inventory) with its id; the profile
    /// dictionaries are keyed by it.
    /// </summary>
    public interface IElement : ISerializable
    {
        int Id { get; }
    }
}
