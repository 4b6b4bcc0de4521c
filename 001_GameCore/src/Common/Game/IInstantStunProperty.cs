namespace GameCore.Common.Game
{
    /// <summary>
    /// Tag for IAllowProperty: while allowed, the maniac's hits are critical without a roll.
    /// </summary>
    public interface IInstantStunProperty : IPropertyCarrier
    {
    }
}
