using GameCore.Data;

namespace GameCore.Common.Game
{
    /// <summary>
    /// Adds whole points to a character attribute; null means no bonus for that attribute.
    /// </summary>
    public interface IAttributeBonusProperty : IPropertyCarrier
    {
        ICell<int> GetAttributeBonus(CharacterAttributeEnum attribute);
    }
}
