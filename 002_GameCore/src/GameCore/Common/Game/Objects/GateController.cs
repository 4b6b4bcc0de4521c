/*
 * Opens a gate when its model's opened flag turns true: the gate's area becomes walkable again,
 * the Open animation plays at a speed scaled to duration, and the collider switches off near the
 * end. Walkability is toggled through one stored A* graph update, so restoring it only has an
 * effect after DisableWalkability has created that update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.Game;
using GameCore.Common.Game.Objects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools.Physic;
using Pathfinding;
using UnityEngine;

namespace GameCore.Common.Game.Objects
{
    public class GateController : MonoBehaviour, IMapObjectController
{
    public static Dictionary<string, GateController> gates = new Dictionary<string, GateController>();
    
    Gate _gate;
    public SpawnPoint spawnPoint;
    public Animator animator;

    public Collider collider;
    Pathfinding.GraphUpdateObject _graphUpdate;

    /// <summary>
    /// Not serialized, so it stays 3 unless set from code.
    /// </summary>
    [NonSerialized] public float duration = 3;
    public void ExportPrepare(GameInstance instance)
    {
    }

    /// <summary>
    /// The gate object sits under a parent, and that parent is what this returns.
    /// </summary>
    public GameObject GetParent() => gameObject.transform.parent.gameObject;

    public GameObject GetGameObject() => spawnPoint.gameObject;

    public SpawnData GetSpawnData()
    {
        spawnPoint.Start();
        return spawnPoint.spawnData;
    }

    public Gate gate
    {
        set
        {
            _gate = value;
            _gate.spawnPoint = spawnPoint.spawnData;
            _gate.anchors = gameObject.GetComponentsInChildren<AnchorPoint>().Select(val => val.position).ToList();
            
            _gate.opened.Bind(val =>
            {
                if (val)
                {
                    EnableWalkability();
                    // With duration 3 the speed is about 3.33 and the collider goes off after 2.4
                    // s.
                    animator.SetFloat("speed", 10 / duration);
                    animator.Play("Open");
                    Invoke(nameof(DisableCollider), duration * 0.8f);
                }
            });
        }
    }

    void Start() {
        gates.Add(GetSpawnData().instanceId, this);
    }

    void OnDestroy() {
        gates.Remove(GetSpawnData().instanceId);
    }

    void DisableCollider()
    {
        collider.enabled = false;
    }

    public void EnableWalkability()
    {
        // DisableWalkability creates the update; before that there is nothing to undo.
        if (_graphUpdate == null)
        {
            return;
        }
        // Reuses the same expanded bounds and flips only the target walkability.
        _graphUpdate.setWalkability = true;
        AstarPath.active.UpdateGraphs(_graphUpdate);
    }

    public void DisableWalkability()
    {
        Bounds b = collider.bounds;

        b.Expand(0.3f);
        _graphUpdate = new Pathfinding.GraphUpdateObject(b);
        _graphUpdate.setWalkability = false;
        _graphUpdate.modifyWalkability = true;
        AstarPath.active.UpdateGraphs(_graphUpdate);
    }
}
}
