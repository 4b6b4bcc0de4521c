using GameCore.Data;

namespace GameCore.Common.Game
{
    /// <summary>
    /// Adds a fractional modifier to a character attribute; null means none for that attribute.
    /// </summary>
    public interface IAttributeModifierProperty : IPropertyCarrier
    {
        ICell<float> GetAttributeModifier(CharacterAttributeEnum attribute);
    }
}
