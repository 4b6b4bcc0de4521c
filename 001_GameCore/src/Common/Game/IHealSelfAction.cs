namespace GameCore.Common.Game
{
    /// <summary>
    /// Action tag for the allow, deny and chance properties: healing oneself (HealSelf).
    /// </summary>
    public interface IHealSelfAction
    {
    }
}
