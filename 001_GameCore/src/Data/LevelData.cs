using System;
using System.Collections.Generic;
using GameCore.Data.MapObjects;

namespace GameCore.Data
{
    /// <summary>
    /// A map as the level editor exports it (ExportLevel) and the match loads it with JsonUtility:
    /// its bounds, every placed object and the spawn points. The match picks the objects it uses
    /// and adds them to the level.
    /// </summary>
    [Serializable]
    public class LevelData : IDisposable
    {
        public MapSize map;
        public List<Generator> generators = new List<Generator>();
        public List<Chest> chests = new List<Chest>();
        public List<Door> doors = new List<Door>();
        public List<Cage> cages = new List<Cage>();
        public List<Gate> gates = new List<Gate>();
        public List<Exit> exits = new List<Exit>();
        public List<SpawnData> spawnPoints = new List<SpawnData>();

        /// <summary>
        /// Disposes the objects no level took (a level sets their level field and disposes them
        /// itself) and drops the lists. The spawn points list is only dropped, since the level may
        /// still use it.
        /// </summary>
        public void Dispose()
        {
            DisposeUnused(ref generators);
            DisposeUnused(ref chests);
            DisposeUnused(ref doors);
            DisposeUnused(ref cages);
            DisposeUnused(ref gates);
            DisposeUnused(ref exits);
            spawnPoints = null;
            map = null;
        }

        private static void DisposeUnused<T>(ref List<T> list) where T : GameInstance
        {
            if (list == null) return;
            foreach (var instance in list)
            {
                if (instance != null && instance.level == null) instance.Dispose();
            }
            list.Clear();
            list = null;
        }
    }
}
