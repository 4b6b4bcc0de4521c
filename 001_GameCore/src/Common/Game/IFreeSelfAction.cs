namespace GameCore.Common.Game
{
    /// <summary>
    /// Action tag for the allow, deny and chance properties: freeing oneself from a cage (FreeSelf).
    /// </summary>
    public interface IFreeSelfAction
    {
    }
}
