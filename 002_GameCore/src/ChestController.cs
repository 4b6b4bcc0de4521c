/*
 * Connects a chest model to its scene object: it copies spawn data, child anchor positions and the
 * inspector role into the model, and plays kick and open animations from its unlock progress and
 * opened flag when an animator is set. Start registers the controller by instance id and hides the
 * object, and assigning the model shows it again, so the chest stays inactive until a model
 * arrives.
 */
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.Game;
using GameCore.Common.Game.Objects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools.Physic;
using UnityEngine;

public class ChestController : MonoBehaviour, IMapObjectController
{
    Chest _chest;
    public Animator animator;
    public Collider collider;
    public Role role;
    Pathfinding.GraphUpdateObject _graphUpdate;

    public SpawnPoint spawnPoint;
    /// <summary>
    /// Copies the inspector role onto the exported instance, which must be a Chest or the cast
    /// throws.
    /// </summary>
    public void ExportPrepare(GameInstance instance)
    {
        ((Chest) instance).role = role;
    }

    public GameObject GetParent() => gameObject;
    public GameObject GetGameObject() => spawnPoint.gameObject;

    public SpawnData GetSpawnData()
    {
        spawnPoint.Start();
        return spawnPoint.spawnData;
    }

    public static Dictionary<string, ChestController> chests = new Dictionary<string, ChestController>();

    public Chest chest
    {
        set
        {
            _chest = value;
            _chest.spawnPoint = spawnPoint.spawnData;
            _chest.anchors = gameObject.GetComponentsInChildren<AnchorPoint>().Select(val => val.position).ToList();
            _chest.role = role;
            
            gameObject.SetActiveSafe(true);
            // Without an animator no listeners are attached, so progress and opening have no
            // visual effect.
            if (animator != null) {
                // Every progress update plays the kick animation, but only for the Maniac role.
                _chest.unlockProgress.ListenUpdates(val => {
                        if (role == Role.Maniac) {
                            animator.Play("Kick");
                        }
                    })
                    .AddTo(_chest.tails);

                _chest.opened.Bind(val => {
                        if (val) {
                            // Only a true value plays Open; a later false plays nothing.
                            animator.Play("Open");
                        }
                    })
                    .AddTo(_chest.tails);
            }
        }
    }

    void Start() {
        chests.Add(GetSpawnData().instanceId, this);
        gameObject.SetActiveSafe(false);
    }

    void OnDestroy() {
        chests.Remove(GetSpawnData().instanceId);
    }

    public void DisableWalkability()
    {
        var b = collider.bounds;

        // Expand grows the bounds' size by 0.3 on each axis, so a 1 by 1 by 1 collider marks a 1.3
        // cube of nodes unwalkable.
        b.Expand(0.3f);
        _graphUpdate = new Pathfinding.GraphUpdateObject(b);
        _graphUpdate.setWalkability = false;
        _graphUpdate.modifyWalkability = true;
        AstarPath.active.UpdateGraphs(_graphUpdate);
    }
}
