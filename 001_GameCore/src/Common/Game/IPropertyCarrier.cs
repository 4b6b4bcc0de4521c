namespace GameCore.Common.Game
{
    /// <summary>
    /// Marks skills, effects and items whose properties a player gathers (GetPropertyAny and the
    /// bonus and modifier sums). Every property interface extends it.
    /// </summary>
    public interface IPropertyCarrier
    {
    }
}
