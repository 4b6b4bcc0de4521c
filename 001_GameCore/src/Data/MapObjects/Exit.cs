using System;

namespace GameCore.Data.MapObjects
{
    /// <summary>
    /// A way out. When a gate opens, the server makes the exit nearest to it active; a survivor who
    /// comes within distance of an active exit (at least 3) escapes.
    /// </summary>
    [Serializable]
    public class Exit : MapObject
    {
        /// <summary>
        /// Escape radius from the level data.
        /// </summary>
        public float distance;

        /// <summary>
        /// Set on the server only; clients do not read it.
        /// </summary>
        [NonSerialized]
        public bool active;

        public override GameInstanceType GetInstanceType() => GameInstanceType.Exit;
    }
}
