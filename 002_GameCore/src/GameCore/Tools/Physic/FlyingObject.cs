/*
 * Moves a thrown item from a character's throwing hand toward a target object. Create(ThrowInfo)
 * picks scale, tilt, start offset and sound for explosive or plain throws. The main Create spawns
 * the prefab, starts its flying animation and calls Init with the hand position. Update then
 * glides the object level toward the target's current ground position each frame. On arrival it
 * damages a player target and destroys itself, and OnDestroy spawns the hit animation and plays
 * the sound at the target.
 */
using UnityEngine;
using GameCore.Common;
using GameCore.Common.AudioSystem;
using GameCore.Common.Game;
using GameCore.Common.Game.Controller;
using GameCore.Common.Game.Objects;
using GameCore.Data.Info;

namespace GameCore.Tools.Physic
{
    public class FlyingObject : MonoBehaviour
    {
        private string soundTag;
        private ItemAnimateController itemAnimateController;
        private Data.MapObjects.GameInstance _to;
    
        private float _speed;
        private Vector3 _realSpeed;
        private bool _finished;
        
        public static void Create(ThrowInfo info)
        {
            // Explosive throws start at the hand, tilt -90 degrees about X and play a hit sound.
            // Plain throws start 10% of the way to the target and have no sound.
            if (info.explosion)
                Create(info.prefab, info.from, info.to, 12f,
                    prefabScale: 0.8f, startRotation: -90f, snd: "Shooter_Hit_1");
            else
                Create(info.prefab, info.from, info.to, 12f, startDistancePoint: 0.1f, prefabScale: 0.4f);
        }

        public static void Create(string objectName, Data.MapObjects.GameInstance from, Data.MapObjects.GameInstance to,
            float speed, float startDistancePoint = 0, float prefabScale = 0.4f,
            float startRotation = 0, string snd = null)
        {
            var newObject = GameCore.UI.Prefab.PrefabObject.InstantiatePrefab(objectName);
            // The 1.4 factor applies on top of prefabScale, so 0.4 gives 0.56.
            newObject.transform.localScale = Vector3.one * prefabScale * 1.4f;
            newObject.transform.localEulerAngles += Vector3.right * startRotation;
            var flyingObject = newObject.AddComponent<FlyingObject>();
            ItemAnimateController animateController = newObject.GetComponent<ItemAnimateController>();

            if (animateController != null
                && !animateController.FlyingAnimationIsNull)
            {
                animateController.InitFlyingAnimation();
            }

            Data.PlayerObject playerObject = from as Data.PlayerObject;
            // For a thrower that is not a player, Init is never called, so _to stays null and
            // Update does nothing.
            if (playerObject == null)
                return;
            MoveController controller = LevelController.instance.characters[playerObject];

            Transform hand = controller.ViewsController.CurrentView.AnimationController.handThrow;

            flyingObject.Init(animateController, hand.position, to, speed, startDistancePoint, snd);
            flyingObject.transform.localEulerAngles = controller.transform.localEulerAngles;
        }
    
        public void Init(ItemAnimateController animateController, Vector3 from, Data.MapObjects.GameInstance to, float speed, float startDistancePoint, string snd)
        {
            Vector3 realTo = GeomUtils.Convert2DToTopDown(to.GetPosition(), 0f);
            if (startDistancePoint > 0)
            {
                // Blends the start point toward the target's ground point. A hand at (0, 2, 0), a
                // target at (10, 0, 0) and 0.1 give (1, 1.8, 0).
                from = from * (1 - startDistancePoint) + realTo * startDistancePoint;
            }
            
            _speed = speed; 
            transform.position = from;
            _to = to;
            itemAnimateController = animateController;
            soundTag = snd;
        }

        void Update()
        {
            if (_finished || _to == null)
                return;
            // The target is re-read every frame so a moving target is followed. y is held at the
            // object's own height, so it flies level.
            Vector3 to = GeomUtils.Convert2DToTopDown(_to.GetPosition());
            to.y = transform.position.y;
            Vector3 diff = to - transform.position;

            // A smooth time of one frame with max speed _speed limits each frame's move to about
            // _speed * deltaTime, so 12 at 60 fps is 0.2 units.
            var newPos = Vector3.SmoothDamp(transform.position, to, ref _realSpeed, Time.deltaTime, _speed, Time.deltaTime);
            transform.position = newPos;

            // Arrival within 0.1 units; a player target receives Blood damage.
            if ((newPos - to).sqrMagnitude <= 0.01f)
            {
                if (_to is Data.PlayerObject)
                {
                    (_to as Data.PlayerObject).damageStream.Send(Data.DamageType.Blood);
                }
                _finished = true;
                Destroy(gameObject);
            }
        }


        private void OnDestroy()
        {
            if (itemAnimateController != null
                && !itemAnimateController.HitAnimationIsNull)
            {
                GameObject hitAnimation;
                hitAnimation = itemAnimateController.InitHitAnimation();

                // The hit effect appears where the object was when it was destroyed.
                hitAnimation.transform.position = gameObject.transform.position;
            }
            
            if (soundTag != null)
            {
                AudioManager.Play(soundTag);
                // The sound just played is attached to the target character's transform so it
                // plays from there. If there is no controller, the sound stays as played.
                var controller = LevelController.GetMoveController(_to.instanceId);
                if (controller == null)
                    return;
                AudioManager.AddSound3D(AudioManager.lastUsedSource, controller.transform);
            }
            _to = null;
        }
    }
}
