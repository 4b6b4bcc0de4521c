using System;
using System.Collections.Generic;
using GameCore.Common.Game.Objects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using UnityEngine;
using Object = UnityEngine.Object;

namespace GameCore.Common.Game
{
    /// <summary>
    /// A map's scene, as the level's scene file holds it: under a root named after the map, a folder per
    /// kind of map object ("Generators", "Chests", ...) with an object "#n" each, which stands at the object's
    /// spawn point and carries it, and a folder "SpawnPoints" of the players' spawn points. The objects'
    /// views (Door/Chest/Cage/Exit controllers on "#n", Generator/Gate controllers one level down, as
    /// ExportLevel numbers them) register themselves in Start under the id of their spawn point's path, the
    /// uniqueId that the level's data (levels/{map}, what the match is played on) gives the same object, so
    /// that LevelController binds each view to its object. There are no scene files here, so the scene is
    /// built from that data.
    /// </summary>
    public static class LevelScene
    {
        public static GameObject Load(Map map)
        {
            var data = JsonUtility.FromJson<LevelData>(Resources.Load<TextAsset>("levels/" + map).text);
            var scene = new GameObject(map.ToString());
            Put(scene, "Generators", data.generators, (o, at) => Bind(ref Child(at, "Generator").AddComponent<GeneratorController>().spawnPoint, at));
            Put(scene, "Chests", data.chests, (o, at) =>
            {
                var chest = at.gameObject.AddComponent<ChestController>();
                chest.role = o.role;
                Bind(ref chest.spawnPoint, at);
            });
            Put(scene, "Doors", data.doors, (o, at) =>
            {
                // The door's model, which its hits and breaking move.
                at.gameObject.AddComponent<BoxCollider>();
                var door = at.gameObject.AddComponent<DoorController>();
                door.hits = o.hits;
                Bind(ref door.spawnPoint, at);
            });
            Put(scene, "Cages", data.cages, (o, at) => Bind(ref at.gameObject.AddComponent<CageController>().spawnPoint, at));
            Put(scene, "Gates", data.gates, (o, at) => Bind(ref Child(at, "Gate").AddComponent<GateController>().spawnPoint, at));
            Put(scene, "Exits", data.exits, (o, at) => Bind(ref at.gameObject.AddComponent<ExitController>().spawnPoint, at));
            var spawnPoints = new GameObject("SpawnPoints").transform;
            spawnPoints.SetParent(scene.transform, false);
            for (var i = 0; i < data.spawnPoints.Count; i++)
                Spawn(spawnPoints, i + 1, data.spawnPoints[i]);
            data.Dispose();
            return scene;
        }

        private static void Put<T>(GameObject scene, string kind, List<T> objects, Action<T, SpawnPoint> view) where T : GameInstance
        {
            var folder = new GameObject(kind).transform;
            folder.SetParent(scene.transform, false);
            for (var i = 0; i < objects.Count; i++)
                view(objects[i], Spawn(folder, i + 1, objects[i].spawnPoint));
        }

        /// <summary>The object "#n" under the folder, standing at the spawn point and carrying it.</summary>
        private static SpawnPoint Spawn(Transform folder, int n, SpawnData data)
        {
            var spawn = new GameObject("#" + n).AddComponent<SpawnPoint>();
            spawn.transform.SetParent(folder, false);
            spawn.transform.position = data.position.Convert2DToTopDown();
            spawn.type = data.type;
            return spawn;
        }

        private static GameObject Child(SpawnPoint at, string name)
        {
            var child = new GameObject(name);
            child.transform.SetParent(at.transform, false);
            return child;
        }

        /// <summary>Points the view at its spawn point, in place of the blank one it was given when added.</summary>
        private static void Bind(ref SpawnPoint field, SpawnPoint at)
        {
            Object.DestroyImmediate(field.gameObject);
            field = at;
        }
    }
}
