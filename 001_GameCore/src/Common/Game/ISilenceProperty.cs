namespace GameCore.Common.Game
{
    /// <summary>
    /// Silences the player: abilities whose IsSilent checks it cannot be used.
    /// </summary>
    public interface ISilenceProperty : IPropertyCarrier
    {
    }
}
