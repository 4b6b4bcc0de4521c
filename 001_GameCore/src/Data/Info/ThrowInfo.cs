using GameCore.Data.MapObjects;

namespace GameCore.Data.Info
{
    /// <summary>
    /// A thrown item for the view to animate: the prefab named after the item, whether it
    /// explodes, and who throws at whom.
    /// </summary>
    public class ThrowInfo
    {
        public string prefab;
        public bool explosion;
        public GameInstance from;
        public GameInstance to;
    }
}
