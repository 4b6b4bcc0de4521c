/*
 * Serializable spawn point. instanceId and ignore are NonSerialized, so they exist only at runtime
 * and are empty after loading.
 */
using System;

namespace GameCore.Data
{
    [Serializable]
    public class SpawnData
    {
        [NonSerialized] public string instanceId;
        public Point position;
        public SpawnType type;

        [NonSerialized] public bool ignore;
    }
}
