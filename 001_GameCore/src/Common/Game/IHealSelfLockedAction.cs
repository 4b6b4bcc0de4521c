namespace GameCore.Common.Game
{
    /// <summary>
    /// Action tag for the allow, deny and chance properties: healing oneself while locked (HealSelfLocked).
    /// </summary>
    public interface IHealSelfLockedAction
    {
    }
}
