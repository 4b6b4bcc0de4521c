namespace GameCore.Data.Info
{
    /// <summary>
    /// A landed strike of the maniac: its target, whether it dealt damage and whether it was
    /// critical (instant).
    /// </summary>
    public class HitInfo
    {
        public PlayerObject target;
        public bool damage;
        public bool instant;
    }
}
