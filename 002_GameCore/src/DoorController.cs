/*
 * Drives a door's scene object from its model: hits shake it, a break launches it as a physics
 * body, and opening swings a rotation tween to a side chosen from the opener's position. Start
 * creates the rigidbody, finds the collider, registers the controller by instance id and registers
 * every child renderer with a transparency component. Physics stays kinematic except during a 0.2
 * s hit window and after a break, where a coroutine waits for the body to stop and then freezes it
 * without a collider.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.AudioSystem;
using GameCore.Common.Game;
using GameCore.Common.Game.Objects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using GameCore.Tools.Physic;
using GameCore.UI.Prefab;
using UnityEngine;
using Random = UnityEngine.Random;

public class DoorController : MonoBehaviour, IMapObjectController
{
    TransparentObject _transparency;
    private bool _broken;
    Door _door;
    public int hits = 3;
    public TweenRotation openTween;
    
    public SpawnPoint spawnPoint;
    private Rigidbody rigidBody;

    public static Dictionary<string, DoorController> doors = new Dictionary<string, DoorController>();
    /// <summary>
    /// Cleared when the door opens and set again only after the close tween finishes with the door
    /// still closed.
    /// </summary>
    bool closedAndCollides = true;
    public Door door
    {
        set
        {
            _door = value;
            _door.spawnPoint = spawnPoint.spawnData;
            _door.anchors = gameObject.GetComponentsInChildren<AnchorPoint>().Select(val => val.position).ToList();
            _door.hits = hits;
            
            _door.hitStream.Listen(val =>
            {
                if (!_broken)
                {
                    // A hit briefly frees the body; EnableKinematic restores kinematic mode 0.2 s
                    // later unless the door broke meanwhile.
                    rigidBody.isKinematic = false;
                    var moveX = val.position.value.x - _door.Position.value.x;
                    var moveY = val.position.value.y - _door.Position.value.y;

                    collider.enabled = true;
                    Invoke(nameof(EnableKinematic), 0.2f);
                    // The 2D offset from door to hit maps onto world X and negated Z for the dust
                    // direction.
                    InitParticle(new Vector3(moveX, 0, -moveY));

                    var doorRotation = gameObject.transform.rotation;
                    // Each quaternion component gets a random offset in [-0.025, 0.025] for a
                    // small wobble.
                    doorRotation.x += (Random.value - 0.5f) * 0.05f;
                    doorRotation.y += (Random.value - 0.5f) * 0.05f;
                    doorRotation.z += (Random.value - 0.5f) * 0.05f;
                    gameObject.transform.rotation = doorRotation;
                    
                }

                AudioManager.Play("pvp_attack");
                AudioManager.AddSound3D(AudioManager.lastUsedSource, transform);
            }).AddTo(_door.tails);

            _door.brokenStream.Listen(direction =>
            {
                _broken = true;
                rigidBody.isKinematic = false;
                // The break direction is an angle; the impulse along it has length 8 and is
                // applied at the collider centre.
                var impulse = Point.FromAngle(direction);
                impulse.SetLength(8f);

                rigidBody.AddForceAtPosition(impulse.Convert2DToTopDown(0), collider.bounds.center, ForceMode.Impulse);
                InitParticle(-impulse.Convert2DToTopDown(0));

                // The collider is off for 0.2 s and moved to the Decors layer before it comes
                // back.
                collider.enabled = false;
                collider.gameObject.layer = LayerMask.NameToLayer("Decors");
                Invoke(nameof(EnableCollider), 0.2f);

                AudioManager.Play("pvp_attack");
                AudioManager.AddSound3D(AudioManager.lastUsedSource, transform);
                StartCoroutine(CheckVelocity());
            }).AddTo(_door.tails);

            _door.opened.Bind(opened =>
            {
                if (opened)
                {
                    closedAndCollides = false;
                    // The handle sound plays only when the tween is not already active, at pitch
                    // 1.05 here; the close sound in Start uses 0.95.
                    if (!openTween.isActiveAndEnabled)
                    {
                        AudioManager.Play("action-doorhandle02");
                        AudioManager.AddSound3D(AudioManager.lastUsedSource, transform);
                        AudioManager.lastUsedSource.pitch = 1.05f;
                    }

                    var doorPosition = openTween.transform.position.ConvertTopDownTo2D();
                    var doorVec1 = _door.Position.value - doorPosition;
                    var doorVec2 = LevelController.GetMoveController(_door.opener.value.instanceId).playerObject.position.value - doorPosition;
                    // Cross product of hinge-to-door and hinge-to-opener vectors: for example
                    // (1,0) and (0,1) give 1, so the target is from.y - 90; a negative value gives
                    // +90, and exactly 0 counts as -90.
                    var sign = doorVec1.x * doorVec2.y - doorVec1.y * doorVec2.x; // cross product
                    var doorScale = gameObject.transform.localScale;
                    // A negative X or Z scale mirrors the door and flips the turn; a zero scale on
                    // either axis makes the target equal the start angle.
                    float mirrorSign = Math.Sign(doorScale.x * doorScale.z);
                    openTween.to.y = openTween.from.y + (sign >= 0 ? -90 : 90) * mirrorSign;

                    openTween.PlayForward();
                }
                else
                {
                    openTween.PlayReverse();
                }
            }).AddTo(_door.tails);

            if (_door.destructed.value)
            {
                gameObject.SetActiveSafe(false);
            }
        }
    }


    IEnumerator CheckVelocity()
    {
        // Gives the thrown door 0.25 s to pick up speed, then polls every 0.1 s until the velocity
        // is exactly zero before freezing it.
        yield return new WaitForSeconds(0.25f);
        while (rigidBody.velocity != Vector3.zero)
        {
            yield return new WaitForSeconds(0.1f);
        }
        
        DisablePhysics();
        yield return null;
    }

    public Collider collider { get; private set; }

    public void ExportPrepare(GameInstance instance)
    {
        ((Door) instance).hits = hits;
    }

    public GameObject GetParent() => gameObject;

    public GameObject GetGameObject() => spawnPoint.gameObject;

    public SpawnData GetSpawnData()
    {
        spawnPoint.Start();
        return spawnPoint.spawnData;
    }

    void Start()
    {
        openTween.duration = LevelController.instance.levelData.doorOpenTime;
        EventDelegate.Add(openTween.onFinished, () =>
        {
            // Ignores tween completions after the model is gone or while the level is tearing
            // down.
            if (_door == null || _door.Disposed || LevelController.level.Disposing)
                return;

            if (!_door.opened.value)
            {
                closedAndCollides = true;
                collider.enabled = true;

                AudioManager.Play("action-doorhandle02");
                AudioManager.AddSound3D(AudioManager.lastUsedSource, transform);
                AudioManager.lastUsedSource.pitch = 0.95f;
            }
        });

        // The body and collider are obtained here, so the model callbacks that touch them rely on
        // Start having already run.
        rigidBody = gameObject.AddComponent<Rigidbody>();
        rigidBody.isKinematic = true;
        collider = GetComponentInChildren<Collider>();
        doors.Add(GetSpawnData().instanceId, this);

        _transparency = gameObject.AddComponent<TransparentObject>();
        var renderers = gameObject.GetComponentsInChildren<Renderer>();
        for (int i = 0, iLength = renderers.Length; i < iLength; i++)
        {
            _transparency.AddRenderer(renderers[i]);
        }

        // Fully opaque at start; TweenAlpha sets the target to 0.
        _transparency.alphaDamping = 1;
        _transparency.targetAlpha = 1;
        _transparency.Init(null);
    }

    void OnDestroy() {
        doors.Remove(GetSpawnData().instanceId);
    }

    private GameObject InitParticle(Vector3 dir)
    {
        // The dust is spawned without a parent at the door's position and aimed with LookAt at a
        // point offset from it by -dir in X and Z.
        var obj = PrefabObject.InstantiatePrefab("effect_Dust", null);

        obj.transform.position = transform.position;
        var v = new Vector3(obj.transform.position.x - dir.x, obj.transform.position.y,
            obj.transform.position.z - dir.z);
        obj.transform.LookAt(obj.transform.InverseTransformDirection(v));
        obj.SetActiveSafe(true);

        return obj;
    }

    void EnableCollider()
    {
        collider.enabled = true;
    }

    void EnableKinematic()
    {
        if (_broken) return;
        rigidBody.isKinematic = true;
    }

    void DisablePhysics()
    {
        rigidBody.isKinematic = true;
        collider.enabled = false;
    }

    void TweenAlpha()
    {
        _transparency.targetAlpha = 0f;
    }
}
