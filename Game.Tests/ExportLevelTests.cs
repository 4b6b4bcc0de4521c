/*
 * Checks the level export from end to end. A scene of map objects and spawn points is built in a
 * temporary folder, exported to JSON, read back as LevelData and compared with the scene. A Match
 * is then started on that data to confirm that the running level has the same objects and spawn
 * positions. Engine state is reset before and after the test.
 */
using System.IO;
using System.Linq;
using GameCore.Common.Game.Objects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    public class ExportLevelTests
    {
        [Fact]
        public void ExportedLevelLoadsBackAndAMatchStartsOnIt()
        {
            EngineLoop.Reset();
            // Export writes Test.json beside the scene file, so both live in this folder.
            var dir = Directory.CreateTempSubdirectory("level").FullName;
            try
            {
                // The editor's part: a scene of a few map objects under ExportLevel's parents.
                SceneManager.LoadScene(Path.Combine(dir, "Test.unity"));
                var export = new GameObject("Map").AddComponent<ExportLevel>();
                // Only the left edge is checked after export; the bounds just have to enclose the
                // objects placed below.
                export.mapSize = new MapSize {left = -20, right = 20, top = 20, bottom = -20};
                Put<GeneratorController>(export.generators, 10, 0, SpawnType.Generator, true);
                Put<GeneratorController>(export.generators, -10, 5, SpawnType.Generator, true);
                Put<ChestController>(export.chests, 5, 5, SpawnType.Chest);
                Put<DoorController>(export.doors, 0, 8, SpawnType.Door);
                Put<CageController>(export.cages, -8, 0, SpawnType.Cages);
                Put<GateController>(export.gates, 0, -15, SpawnType.Gate, true);
                Put<ExitController>(export.exits, 0, -18, SpawnType.Exit);
                // Four survivor spawns at x = -3, -1, 1 and 3, all at z = -3.
                for (var i = 0; i < 4; i++) Put<SpawnPoint>(export.spawnPoints, i * 2 - 3, -3, SpawnType.Survivor);
                Put<SpawnPoint>(export.spawnPoints, 17, 0, SpawnType.Maniac);

                export.Export();
                var data = JsonUtility.FromJson<LevelData>(File.ReadAllText(Path.Combine(dir, "Test.json")));

                // The same objects (id = the hashed path of the object's spawn point), positions and spawn points.
                var objects = export.GetComponentsInChildren<IMapObjectController>()
                                    .Select(c => (c.GetSpawnData().instanceId, c.GetSpawnData().position.x, c.GetSpawnData().position.y, c.GetSpawnData().type)).ToList();
                // Two generators plus one each of chest, door, cage, gate and exit make the 7.
                var exported = Objects(data.generators, data.chests, data.doors, data.cages, data.gates, data.exits);
                Assert.Equal(7, exported.Length);
                // The comparison keeps order, so the scene's objects must appear in the exported
                // order: generators, chests, doors, cages, gates, exits.
                Assert.Equal(objects, exported.Select(o => (o.uniqueId, o.spawnPoint.position.x, o.spawnPoint.position.y, o.spawnPoint.type)));
                Assert.Equal(-20f, data.map.left);
                // The level's plane takes y = -z, so a survivor spawn at z = -3 is expected at y =
                // 3.
                var spawns = export.spawnPoints.GetComponentsInChildren<SpawnPoint>()
                                   .Select(sp => (x: sp.transform.position.x, y: -sp.transform.position.z, sp.type)).ToList();
                Assert.Equal(spawns, data.spawnPoints.Select(sp => (sp.position.x, sp.position.y, sp.type)));

                // A match on the exported level: its objects and the players at its spawn points.
                using (var match = new Match(levelData: data))
                {
                    var level = match.Level;
                    Assert.True(match.Simulation.Started);
                    var inMatch = Objects(level.generators, level.chests, level.doors, level.cages, level.gates, level.exits);
                    // Ids are compared after sorting, since the running level need not keep the
                    // export's order.
                    Assert.Equal(objects.Select(o => o.instanceId).OrderBy(id => id), inMatch.Select(o => o.uniqueId).OrderBy(id => id));
                    // The four survivors must stand exactly on the four survivor spawn points,
                    // compared as sorted (x, y) pairs.
                    Assert.Equal(spawns.Where(sp => sp.type == SpawnType.Survivor).Select(sp => (sp.x, sp.y)).OrderBy(p => p),
                                 level.survivors.Select(p => (p.position.value.x, p.position.value.y)).OrderBy(p => p));
                    var maniac = spawns.Single(sp => sp.type == SpawnType.Maniac);
                    Assert.Equal((maniac.x, maniac.y), (match.Maniac.position.value.x, match.Maniac.position.value.y));
                }
            }
            finally
            {
                // Runs even when an assertion fails, so later tests get a reset engine and the
                // folder is removed with its contents.
                EngineLoop.Reset();
                Directory.Delete(dir, true);
            }
        }

        /// <summary>
        /// Untyped lists let objects of different types be flattened, in argument order, into one
        /// array of GameInstance.
        /// </summary>
        private static GameInstance[] Objects(params System.Collections.IEnumerable[] lists)
        {
            return lists.SelectMany(list => list.Cast<GameInstance>()).ToArray();
        }

        /// <summary>
        /// An object at (x, z) under the parent, its spawn point (a blank child) of the type; generators and
        /// gates one level down, under the "#n" object that the export numbers.
        /// </summary>
        private static void Put<T>(GameObject parent, float x, float z, SpawnType type, bool nested = false) where T : Component
        {
            var go = new GameObject(typeof(T).Name);
            // A nested object hangs under a blank "#" parent, which then becomes the root attached
            // to the given parent.
            if (nested) go.transform.SetParent(new GameObject("#").transform, false);
            go.transform.root.SetParent(parent.transform, false);
            // Set after parenting, so the world position is (x, 0, z) whatever the parents'
            // placement.
            go.transform.position = new Vector3(x, 0, z);
            go.AddComponent<T>();
            // When T is SpawnPoint this finds the component just added, since
            // GetComponentInChildren includes the object itself; for other types a SpawnPoint must
            // be on go or below it once T is added.
            go.GetComponentInChildren<SpawnPoint>().type = type;
        }
    }
}
