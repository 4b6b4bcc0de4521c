/*
 * Places and drives a character's scene object from its PlayerObject. Init adds a Seeker, a
 * TransparentObject, a ViewsController and a kinematic Rigidbody. Ready must come after Init: it
 * snaps the object to the ground, binds rotation, forced moves, sounds, teleport and damage
 * effects, visibility, escape and morphing, and registers the Seeker in
 * Level.PathfindingControllers. Subscriptions go either to tails, which OnDestroy disposes of, or
 * to the player's own tails. Every Update also runs the local Survivor's warning for a nearby
 * maniac.
 */
using System;
using System.Collections;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using GameCore.UI.Prefab;
using UnityEngine;
using System.Collections.Generic;
using GameCore.Common.Game.Effects;
using GameCore.Common.AudioSystem;

namespace GameCore.Common.Game.Controller
{
    public class MoveController : MonoBehaviour
    {
        public const float LOCAL_PLAYER_SLOPE_LIMIT = 35f;
        [NonSerialized]
        public PlayerObject         playerObject;
        private Rigidbody           RigidBody;
        private AudioSource         audioSource;
        /// <summary>
        /// Seconds left before the warning laugh may play again. It counts down each Update for the
        /// local Survivor.
        /// </summary>
        private float               maniacLaughCooldown;
        
        public GameCore.Data.PlayerData playerData => playerObject.playerData;
        
        [NonSerialized] 
        public  ConnectionCollector tails = new ConnectionCollector();
        
        public Seeker Seeker { get; private set; }
        
        public TransparentObject TransparentObject { get; private set; }
        
        public Prefabs.ViewsController ViewsController {get; private set;}
        
        /// <summary>
        /// A maniac closer than this many units triggers the warning.
        /// </summary>
        private const float distanceWarningSound = 6f;
        /// <summary>
        /// The cooldown that is restored after a warning check.
        /// </summary>
        private const float timeBetweenWarningSound = 6f;
        
        public void Init(PlayerObject playerObject, CharacterViewTypes defaultView, List<CharacterViewTypes> otherViews = null) {
            this.playerObject = playerObject;
            Seeker = gameObject.AddComponent<Seeker>();
            TransparentObject = gameObject.AddComponent<TransparentObject>();
            TransparentObject.Init(null);
            ViewsController = gameObject.AddComponent<Prefabs.ViewsController>();
            ViewsController.Init(this, defaultView, otherViews);
            
            RigidBody = gameObject.AddComponent<Rigidbody>();
            // Being kinematic, the body is not moved by physics forces or gravity. The transform
            // writes in Ready place it instead.
            RigidBody.isKinematic = true;
        }
        
        public void Ready() {
            // position
            transform.position = GeomUtils.HeightRaycast(playerObject.PlayerMovement.localPosition.value, default(Point));
            // rotation
            playerObject.PlayerMovement.localRotation.Bind((short rotation) => {
                var cachedRotation = transform.localEulerAngles;
                // The synced rotation is offset by 90 degrees, so a rotation of 0 gives a yaw of
                // 90.
                cachedRotation.y = rotation + 90;
                transform.localEulerAngles = cachedRotation;
            }).AddTo(tails);

            playerObject.PlayerMovement.forceUpdate.Listen(position => {
                transform.position = GeomUtils.HeightRaycast(position, default(Point));
            }).AddTo(tails);
            playerObject.soundStream.Listen((soundName, delay) => {
                AudioManager.Play(soundName, delay);
                AudioManager.AddSound3D(AudioManager.lastUsedSource, this.transform);
            }).AddTo(tails);
            
            playerObject.teleportProgress.ListenUpdates(progressValue => {
                // The cloud effect is on while progress is positive. At zero or below it is also
                // force-disabled with no delay.
                ParticleEffect.SetEffectState(this, "DarkCloudPlayerTeleportation", progressValue > 0, true);
                if (progressValue <= 0) {
                    ParticleEffect.EffectForceDisable(this, "DarkCloudPlayerTeleportation", 0f);
                }
            }).AddTo(tails);
            playerObject.damageStream.Listen((damageT) => {
                if (damageT == DamageType.Poison) {
                    var poison = NGUITools.AddChild(gameObject, PrefabCollection.GetPrefab("Poison"));
                    poison.transform.localPosition = Vector3.zero;
                    AudioManager.Play("Stab_Knife_01");
                    AudioManager.AddSound3D(AudioManager.lastUsedSource, this.transform);
                } else if (damageT == DamageType.Blood) {
                    var blood = NGUITools.AddChild(gameObject, PrefabCollection.GetPrefab("Blood"));
                    blood.transform.localPosition = Vector3.zero;
                    AudioManager.Play("pvp_attack");
                    AudioManager.AddSound3D(AudioManager.lastUsedSource, this.transform);
                }
            }).AddTo(tails);
           
            // Registers this Seeker under the player's instance id, or replaces the existing
            // entry, so a re-created controller takes over the slot.
            if (!Level.PathfindingControllers.ContainsKey(playerObject.instanceId))
                Level.PathfindingControllers.Add(playerObject.instanceId, this.Seeker);
            else Level.PathfindingControllers[playerObject.instanceId] = this.Seeker;

            // The local player is never hidden on disconnect; dead or locked bodies also stay
            // visible.
            if (playerObject != LevelController.me) {
                // This subscription is added to the player's tails, not this component's, so
                // OnDestroy here does not remove it.
                playerObject.connected.Bind(val => {
                    var state = playerObject.state.value;
                    if (state == PlayerState.Dead || state == PlayerState.Locked) {
                        return;
                    }
                    this.gameObject.SetActiveSafe(val);
                }).AddTo(playerObject.tails);
            }
            
            if (playerObject.isLocal) {
                playerObject.PlayerProperties.invisibility.Bind(val => {
                    // When invisible, the local player switches to the invisible layer and fades
                    // to alpha 0.2 instead of disappearing.
                    ViewsController.SetPhysicalLayer(val == false ? LevelController.instance.VisibleCharacterLayer : LevelController.instance.InvisibleCharacterLayer);
                    TransparentObject.targetAlpha = !val ? 1f : 0.2f;
                }).AddTo(playerObject.tails);
            }
            if (playerObject.isRemote || playerObject.IsBot) {
                playerObject.PlayerProperties.invisibility.Bind(val => {
                    ViewsController.SetPhysicalLayer(val == false ? LevelController.instance.VisibleCharacterLayer : LevelController.instance.InvisibleCharacterLayer);
                    // A remote player or bot is fully opaque only when it is visible and its
                    // position is known; otherwise the alpha is 0.
                    TransparentObject.targetAlpha = !val ? (playerObject.PlayerMovement.KnowPosition.value ? 1f : 0f) : 0f;
                }).AddTo(playerObject.tails);
                // Applies the same alpha rule as the invisibility binding, so a change in either
                // cell updates it.
                playerObject.PlayerMovement.KnowPosition.Bind(knownPos => {
                    TransparentObject.targetAlpha = !knownPos ? 0f : (!playerObject.PlayerProperties.invisibility.value ? 1f : 0f);
                }).AddTo(playerObject.tails);
            }
            
            
            playerObject.isEscaped.Bind(isEscaped => {
                if (isEscaped) {
                    // One second after escaping, the child that carries the AnimationController is
                    // deactivated.
                    StartCoroutine(SetActiveCharacter(this.gameObject.GetComponentInChildren<AnimationController>().transform.gameObject));
                }
            });
            
            // While the mask effect is active, the view switches to the prefab of the effect's
            // character id. When the effect ends, the default view returns.
            playerObject.PlayerEffects.GetEffect<AncientMaskEffect>().active.Bind(act => {
                OnMorph(act, playerObject.PlayerEffects.GetEffect<AncientMaskEffect>().charaId.value);
            }).AddTo(tails);
            
            AfterInit();
        }
       
       private void OnMorph(bool morph, int charId) {
            ViewsController.ChangeView(!morph ? ViewsController.DefaultViewType : Config.Inst.Characters[charId].prefabTag.ToCharacterViewType());
       }
       
       public IEnumerator SetActiveCharacter(GameObject obj) {
            yield return new WaitForSeconds(1f);
            obj.SetActiveSafe(false);
       }

       protected virtual void AfterInit() {
       }
       
        public void CheckEffect(BaseEffect effect) {
            // The icon value is 1 while the effect is not shown, and otherwise follows the
            // effect's progress.
            effect.IsShown.Merge(effect.progress, (shown, progress) => !shown? 1: progress).Bind(val => {
                GameCore.UI.Map.UIMapEffectsIcons.inst.Show(effect, val);
            }).AddTo(tails);
        }
       
       protected virtual void OnDestroy() {
            if (tails != null) {
                tails.Dispose();
                tails = null;
            }
        }
       
        protected virtual void Update() {
            // Passes true, cancelling everything, when any link from the views controller to the
            // avatar is missing.
            UpdateSounds(ViewsController == null || ViewsController.CurrentView == null || ViewsController.CurrentView.AnimationController == null || ViewsController.CurrentView.AnimationController.avatar == null);
        }
        
        private void UpdateSounds(bool isCancelAll) {
            // Activity Idle also stops the loop.
            if (!isCancelAll && playerObject.activity.value == PlayerActivity.Idle) {
                isCancelAll = true;
            }
            if (isCancelAll && audioSource != null) {
                audioSource.loop = false;
                audioSource.Stop();
                audioSource = null;
            }
            // Only the character held as the level's characterController runs the warning, and
            // only when it is a Survivor.
            if (LevelController.instance.characterController == this && playerData.role == Role.Survivor) {
                maniacLaughCooldown -= Time.fixedDeltaTime;
                PlayerObject maniac = playerObject.level.maniacs.FirstMatch();
                // With no maniac the distance is 0, but the null check below keeps that from
                // counting as near.
                float distToManiac = maniac == null ? 0 : maniac.position.value.Distance(playerObject.position.value);
                // While the maniac stays within 6 units, the cooldown is reset to 6 every frame
                // and so never reaches 0. The laugh therefore plays on entry only after the maniac
                // has been out of range for about 6 seconds, or on the first approach.
                if (maniac != null && distToManiac < distanceWarningSound) {
                    // A maniac in stealth returns before the reset, so the countdown keeps running
                    // while it is hidden.
                    if (maniac.PlayerProperties.stealth.value) {return;}
                    if (maniacLaughCooldown <= 0) {
                        AudioManager.Play("Laugh_Evil_02");
                    }
                    maniacLaughCooldown = timeBetweenWarningSound;
                } else if (maniac == null) {
                    // With no maniac in the level, the cooldown is held at 1 second.
                    maniacLaughCooldown = 1;
                }
            }
        }
    }
}
