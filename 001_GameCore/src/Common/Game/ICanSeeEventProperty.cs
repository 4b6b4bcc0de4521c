using GameCore.Data;

namespace GameCore.Common.Game
{
    /// <summary>
    /// Lets the player see minimap notifications of the given kind while the cell is true.
    /// </summary>
    public interface ICanSeeEventProperty : IPropertyCarrier
    {
        ICell<bool> GetCanSeeEventProperty(MinimapEvent eventType);
    }
}
