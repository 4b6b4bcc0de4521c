using GameCore.Data;

namespace GameCore.Common.Game
{
    /// <summary>
    /// Puts the player into State while the carrier is active; the highest state wins.
    /// </summary>
    public interface IStateProperty : IPropertyCarrier
    {
        ICell<PlayerState> State { get; }
    }
}
