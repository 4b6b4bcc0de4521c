/*
 * Links an exit model to its scene object by copying spawn data and child anchor positions into it
 * when assigned, and keeps a static map from spawn instance id to controller that Start fills and
 * OnDestroy empties.
 */
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.Game;
using GameCore.Common.Game.Objects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools.Physic;
using UnityEngine;

public class ExitController : MonoBehaviour, IMapObjectController
{
    public static Dictionary<string, ExitController> exits = new Dictionary<string, ExitController>();
    public SpawnPoint spawnPoint;

    Exit _exit;

    public void ExportPrepare(GameInstance instance)
    {
    }

    public GameObject GetParent() => gameObject;
    public GameObject GetGameObject() => spawnPoint.gameObject;

    public SpawnData GetSpawnData()
    {
        spawnPoint.Start();
        return spawnPoint.spawnData;
    }

    public Exit exit
    {
        set
        {
            _exit = value;
            _exit.spawnPoint = spawnPoint.spawnData;
            _exit.anchors = gameObject.GetComponentsInChildren<AnchorPoint>().Select(val => val.position).ToList();
        }
    }

    public void Start() {
        // Dictionary.Add throws when two exits share an instance id.
        exits.Add(GetSpawnData().instanceId, this);
    }

    void OnDestroy() {
        exits.Remove(GetSpawnData().instanceId);
    }
}
