/*
 * Binds a cage model to its scene object: assigning the cage copies the spawn data and child
 * anchor positions into the model, then mirrors its locked flag onto the collider and a rotation
 * tween. Each controller registers itself in a static map keyed by spawn instance id on Start,
 * leaves it on destroy, and can mark its collider area as unwalkable in the A* graph.
 */
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.Game;
using GameCore.Common.Game.Objects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools.Physic;
using Galvaro.Tools;
using UnityEngine;

public class CageController : MonoBehaviour, IMapObjectController
{
    public TweenRotation TR;
    public Collider collider;
    public SpawnPoint spawnPoint;

    Cage _cage;
    Pathfinding.GraphUpdateObject _graphUpdate;

    public void ExportPrepare(GameInstance instance)
    {
    }

    public GameObject GetParent() => gameObject;
    public GameObject GetGameObject() => spawnPoint.gameObject;

    public SpawnData GetSpawnData()
    {
        // Runs the spawn point's Start before reading spawnData, so the value read reflects that
        // setup even if Unity has not yet started the spawn point.
        spawnPoint.Start();
        return spawnPoint.spawnData;
    }

    public static Dictionary<string, CageController> cages = new Dictionary<string, CageController>();

    public Cage cage
    {
        set
        {
            _cage = value;
            _cage.spawnPoint = spawnPoint.spawnData;
            _cage.anchors = gameObject.GetComponentsInChildren<AnchorPoint>().Select(val => val.position).ToList();
            _cage.locked.Bind(val =>
            {
                collider.enabled = val;
                if (val)
                {
                    TR.PlayFormEnd();
                }
                else
                {
                    TR.PlayFormStart();
                }
            }).AddTo(_cage.tails);
        }
    }

    public void Start() {
        // Dictionary.Add throws if another cage already registered the same instance id.
        cages.Add(GetSpawnData().instanceId, this);
    }

    void OnDestroy() {
        cages.Remove(GetSpawnData().instanceId);
    }

    public void DisableWalkability()
    {
        var b = collider.bounds;

        b.Expand(0.3f);
        _graphUpdate = new Pathfinding.GraphUpdateObject(b);
        _graphUpdate.setWalkability = false;
        _graphUpdate.modifyWalkability = true;
        AstarPath.active.UpdateGraphs(_graphUpdate);
    }
}
