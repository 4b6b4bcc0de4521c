/*
 * Serializes the level's objects to a JSON file beside the active scene. Prepare walks the
 * children of each group root (generators, chests, doors, cages, gates and exits) and turns every
 * controller into its data type through PrepareObject. It also collects spawn data from the spawn
 * points. Export turns the resulting LevelData into JSON and writes it. PrepareObject numbers
 * objects per type and renames their parents as it goes, so an export also changes the scene
 * hierarchy.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameCore.Common.Game.Objects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace GameCore.Tools
{
    [ExecuteInEditMode]
    public class ExportLevel : MonoBehaviour
    {
        public GameObject generators;
        public GameObject chests;
        public GameObject doors;
        public GameObject cages;
        public GameObject gates;
        public GameObject exits;
        public GameObject spawnPoints;
        public MapSize mapSize;

        private Dictionary<object, int> _counters;

        public void Export()
        {
            var data = Prepare();
            var json = JsonUtility.ToJson(data);
            // The scene path with "unity" replaced, so Assets/Levels/Arena.unity becomes
            // Assets/Levels/Arena.json. Replace swaps every occurrence of the text anywhere in the
            // path.
            var exportPath = SceneManager.GetActiveScene().path.Replace("unity", "json");
            File.WriteAllText(exportPath, json);
        }

        LevelData Prepare()
        {
            var level = new LevelData();
            level.map = mapSize;
            // Counters start fresh on each export, so numbering restarts at 1 for every type.
            _counters = new Dictionary<object, int>();
            
            level.generators = generators.GetComponentsInChildren<GeneratorController>()
                                         .Select(PrepareObject<Generator>).ToList();

            level.chests = chests.GetComponentsInChildren<ChestController>()
                                 .Select(PrepareObject<Chest>).ToList();

            level.doors = doors.GetComponentsInChildren<DoorController>()
                               .Select(PrepareObject<Door>).ToList();
            
            level.cages = cages.GetComponentsInChildren<CageController>()
                               .Select(PrepareObject<Cage>).ToList();

            level.gates = gates.GetComponentsInChildren<GateController>()
                               .Select(PrepareObject<Gate>).ToList();
            
            level.exits = exits.GetComponentsInChildren<ExitController>()
                               .Select(PrepareObject<Exit>).ToList();

            level.spawnPoints = spawnPoints.GetComponentsInChildren<SpawnPoint>()
                                           .Select(sp =>
                                           {
                                               // Start is called directly so each spawn point fills
                                               // spawnData before it is read.
                                               sp.Start();
                                               return sp.spawnData;
                                           }).ToList();

            return level;
        }

        private T PrepareObject<T>(IMapObjectController controller) where T : GameInstance
        {  
            var type = typeof(T);
            if (!_counters.ContainsKey(type))
            {
                _counters.Add(type, 0);
            }
            // Running count per type. The third Door handled gets its parent renamed "#3", however
            // many chests came before it.
            _counters[type]++;

            T instance = (T)System.Activator.CreateInstance(typeof(T));
            // The parent is renamed before GetGameObjectPathMD5 is called on the object, so any
            // name that hash reads along the path is already the new "#n" one.
            controller.GetParent().name = "#" + _counters[type];
            controller.ExportPrepare(instance);
            instance.uniqueId = SerializationUtil.GetGameObjectPathMD5(controller.GetGameObject());
            instance.spawnPoint = controller.GetSpawnData();
            
            return instance;
        }

        public void ExportGraph()
        {
        }

        private void OnDrawGizmosSelected()
        {
            // Outlines the map bounds as a translucent red rectangle at height 10, with mapSize
            // left and right on X and top and bottom on Z.
            Gizmos.color = new Color(1, 0, 0, 0.5f);
            Vector3 topLeft = new Vector3(mapSize.left, 10, mapSize.top);
            Vector3 bottomLeft = new Vector3(mapSize.left, 10, mapSize.bottom);
            Vector3 bottomRight = new Vector3(mapSize.right, 10, mapSize.bottom);
            Vector3 topRight = new Vector3(mapSize.right, 10, mapSize.top);

            Gizmos.DrawLine(topLeft, bottomLeft);
            Gizmos.DrawLine(bottomLeft, bottomRight);
            Gizmos.DrawLine(bottomRight, topRight);
            Gizmos.DrawLine(topRight, topLeft);
        }
    }
}
