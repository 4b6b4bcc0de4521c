using GameCore.Data;

namespace GameCore.Common.Game
{
    /// <summary>
    /// Adds a bonus to a character property; null means no bonus for that property.
    /// </summary>
    public interface IPropertyBonusProperty : IPropertyCarrier
    {
        ICell<float> GetPropertyBonus(CharacterPropertyEnum property);
    }
}
