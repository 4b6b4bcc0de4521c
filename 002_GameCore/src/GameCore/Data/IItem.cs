using GameCore.Common.Game.Items;

namespace GameCore.Data
{
    /// <summary>
    /// An item stack in the profile: its id, how many, and the item's config.
    /// </summary>
    public interface IItem : IElement
    {
        ICell<int> Count { get; }
        ItemData Config { get; }
    }
}
