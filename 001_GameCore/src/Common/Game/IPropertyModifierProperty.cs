using GameCore.Data;

namespace GameCore.Common.Game
{
    /// <summary>
    /// Adds a fractional modifier to a character property; null means none for that property.
    /// </summary>
    public interface IPropertyModifierProperty : IPropertyCarrier
    {
        ICell<float> GetPropertyModifier(CharacterPropertyEnum property);
    }
}
