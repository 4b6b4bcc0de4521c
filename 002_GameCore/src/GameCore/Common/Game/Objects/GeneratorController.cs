/*
 * Presents a generator model in the scene: a not-working effect plays while it is unrepaired, and
 * once it is repaired a looping 3D sound starts, along with the animator and fog particle when an
 * animator is set. Start registers the controller by instance id, spawns the effect and
 * deactivates the object until a model is assigned, which reactivates it and subscribes to
 * explosion, hit and repair events. FixedUpdate polls the repaired flag each physics step to
 * switch the effect and sound.
 */
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.AudioSystem;
using GameCore.Common.Game;
using GameCore.Common.Game.Objects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools.Physic;
using GameCore.UI.Prefab;
using UnityEngine;

namespace GameCore.Common.Game.Objects
{
    public class GeneratorController : MonoBehaviour, IMapObjectController
{
    Generator _generator;
    public SpawnPoint spawnPoint;
    public Collider collider;
    public Animator animator;
    public GameObject fogParticle;

    public static Dictionary<string, GeneratorController> generators = new Dictionary<string, GeneratorController>();
    /// <summary>
    /// Guards AddSound so the loop starts once per repaired period.
    /// </summary>
    bool isAddedSound = false;
    Particles.GeneratorEffectsController effect;
    AudioSource soundSource;

    Pathfinding.GraphUpdateObject _graphUpdate;
    

    public Generator generator
    {
        set
        {
            _generator = value;
            // Each explosion event spawns the explosion effect and sound through AnimationExplode.
            _generator.explodeStream.Listen(AnimationExplode);
            _generator.spawnPoint = spawnPoint.spawnData;
            _generator.anchors = gameObject.GetComponentsInChildren<AnchorPoint>().Select(val => val.position).ToList();
            _generator.hitStream.Listen(val =>
            {
                AudioManager.Play("pvp_attack");
                AudioManager.AddSound3D(AudioManager.lastUsedSource, transform);
            });
            gameObject.SetActiveSafe(true);

            if (animator != null) {
                _generator.repaired.Bind(b => {
                        // The animator and fog run only while repaired; Enable plays each time the
                        // flag becomes true.
                        animator.enabled = b;
                        fogParticle.SetActiveSafe(b);
                        if (b) {
                            animator.Play("Enable");
                        }
                    })
                    .AddTo(_generator.tails);
            }
        }
    }

    public void ExportPrepare(GameInstance instance)
    {
    }

    public GameObject GetParent() => gameObject.transform.parent.gameObject;
    public GameObject GetGameObject() => spawnPoint.gameObject;

    public SpawnData GetSpawnData()
    {
        spawnPoint.Start();
        return spawnPoint.spawnData;
    }

    void Start()
    {
        generators.Add(GetSpawnData().instanceId, this);
        effect = PrefabObject.InstantiatePrefab("effect_GeneratorNotWorking", transform).GetComponent<Particles.GeneratorEffectsController>();
        effect.transform.gameObject.SetActiveSafe(true);
        
        gameObject.SetActiveSafe(false);
    }
    void OnDestroy() {
        generators.Remove(GetSpawnData().instanceId);
    }

    void FixedUpdate()
    {
        if (LevelController.level == null) return;
        if (LevelController.level.Disposing) return;
        if (_generator == null) return;
        // Resetting isAddedSound means a repair, breakdown and second repair starts a fresh loop;
        // the old source is stopped and dropped.
        if (_generator.repaired.value == false)
        {
            isAddedSound = false;
            if (soundSource != null)
            {
                soundSource.Stop();
                soundSource = null;
            }
            if (effect != null)
            {
                // Play is called on every physics step while the generator is unrepaired.
                effect.Play();
            }
            return;
        }

        if (effect != null)
        {
            effect.Stop();
        }

        AddSound();
    }

    void AddSound()
    {
        if (isAddedSound) return;

        isAddedSound = true;
        // The source is taken from lastUsedSource right after Play, so these calls must stay in
        // this order.
        AudioManager.Play("menu_click");
        AudioManager.AddSound3D(AudioManager.lastUsedSource, transform);
        soundSource = AudioManager.lastUsedSource;
        soundSource.loop = true;
        // Loops at double pitch until FixedUpdate stops it.
        soundSource.pitch = 2f;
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

    public void AnimationExplode(bool notify)
    {
        // Parented to the spawn point and reset to unit scale, zero rotation and 0.5 units up, so
        // it sits on the generator whatever transform the prefab stores.
        var effect = PrefabObject.InstantiatePrefab("effect_Explode", spawnPoint.transform);
        effect.transform.localScale = Vector3.one;
        effect.transform.localPosition = Vector3.up * 0.5f;
        effect.transform.localEulerAngles = Vector3.zero;
        effect.SetActiveSafe(true);
        AudioManager.Play("small_explosion", 0f);
        AudioManager.AddSound3D(AudioManager.lastUsedSource, spawnPoint.transform);
    }
}
}
