/*
 * Drives a character's Animator from the reactive streams and cells of a PlayerObject. Init must
 * run before anything else: it subscribes handlers for state, activity, speed, attacks, hits,
 * screams, stuns and special actions, and keeps every subscription in tails so that OnDestroy can
 * dispose of them. It then adds a StepController and a ThrowController to the animator's object.
 * Each handler returns early while the GameObject is inactive in the hierarchy; otherwise it
 * writes animator parameters or plays named states through Play. Play and WaitForAnimationEnd
 * share the Survivor-only busy flag, and the hit and scream handlers send sound names through the
 * player's sound stream.
 */
using System;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.UI.Prefab;
using UnityEngine;
using System.Collections.Generic;
using GameCore.Common.Game.Controller;
using GameCore.Common.AudioSystem;

namespace GameCore.Common.Game
{
    public class AnimationController : MonoBehaviour
    {
        public PlayerObject          playerObject;
        private Animator             _animator;
        public Transform             head, footLeft, footRight, handThrow, pelvis;
        /// <summary>
        /// Owns every subscription made in Init. It is null before Init runs and again after
        /// OnDestroy has disposed of it.
        /// </summary>
        private ConnectionCollector  tails;
        [NonSerialized]
        public Dictionary<string, GameObject> particles = new Dictionary<string, GameObject>();
        /// <summary>
        /// Scales the incoming movement speed before it reaches the animator, so a sent speed of 5
        /// becomes 6.
        /// </summary>
        private float                speedMultiplyer = 1.2f;
        public  Animator animator {
            get {
                // Finds the Animator among the children on first access and caches it in
                // _animator. While no Animator is found, the search repeats on every access.
                return _animator ?? (_animator = GetComponentInChildren<Animator>());
            }
        }
        public static Transform GetHead(GameInstance character)
        {
            // Finds the character's move controller by instance id and returns the head transform
            // of that controller's current view.
            return LevelController.GetMoveController(character.instanceId).ViewsController.CurrentView.AnimationController.head;
        }
        
        public GameObject            avatar => animator.gameObject;
        
        public bool active => gameObject.activeInHierarchy;
        
        public void Init (PlayerObject player, bool debug = false) {
            playerObject = player;
            tails = new ConnectionCollector();
            playerObject.attackStream.Listen(OnAttack).AddTo(tails);
            playerObject.damageStream.Listen(OnHit).AddTo(tails);
            playerObject.screamInternalStream.Listen(OnScream).AddTo(tails);
            // Adrenaline overrides the synced state, so an adrenalised player always animates as
            // Adrenaline whatever the state cell holds.
            playerObject.state.Merge(playerObject.PlayerEffects.AdrenalineEffect.active, (state, adrenaline) => adrenaline ? PlayerState.Adrenaline : state).BindHistoric(OnChangeState).AddTo(tails);
            playerObject.activity.Bind(OnChangeActivity).AddTo(tails);
            playerObject.speedStream.Listen(OnChangeSpeed).AddTo(tails);
            playerObject.abilitySpeed.Bind(OnChangeAbilitySpeed).AddTo(tails);
            playerObject.specialActionStream.Listen(OnSpecialAction).AddTo(tails);
            playerObject.stunned.ListenUpdates(OnStunned).AddTo(tails);
            playerObject.successAttack.Listen(OnSuccessAttack).AddTo(tails);
           
            // Both helpers go on the animator's GameObject and receive this controller. Each call
            // to Init adds another pair of them.
            var stepController = animator.gameObject.AddComponent<StepController>();
            stepController.Init(this);
            var throwController = animator.gameObject.AddComponent<ThrowController>();
            throwController.Init(this);
        }
        
        /// <summary>
        /// Disposing of tails stops every handler subscribed in Init. The null check covers a
        /// controller whose Init never ran and a second call.
        /// </summary>
        private void OnDestroy() {
            if (tails != null) {
                tails.Dispose();
                tails = null;
            }
        }
        
        /// <summary>
        /// Both the old and the new state are passed as integers, so animator transitions can
        /// depend on the state being left. A Survivor entering Stunned also plays Fall.
        /// </summary>
        private void OnChangeState (PlayerState previousState, PlayerState state) {
            if (!active) {
                return;
            }
            animator.SetInteger("previousState", (int)previousState);
            animator.SetInteger("state", (int)state);
            switch (state) {
                case PlayerState.Stunned:
                if (playerObject.playerData.role == Role.Survivor) {
                    StartCoroutine(Fall());
                }
                break;
            }
        }
        
        private void OnChangeActivity (PlayerActivity activity) {
            if (!active) {
                return;
            }
            // Activity is forwarded only for Survivors. For other roles the animator keeps
            // whatever activity value it already holds.
            if (playerObject.playerData.role == Role.Survivor) {
                animator.SetInteger("activity", (int)activity);
            }
        }
        
        private void OnChangeSpeed (float speed) {
            if (!active) {
                return;
            }
            // A stunned or dead player animates at zero speed, whatever value was sent.
            if (playerObject.stunned.value || playerObject.isDead.value) {
                animator.SetFloat("speed", 0);
                return;
            }
            speed *= speedMultiplyer;
            animator.SetFloat("speed", speed);
        }
        
        private void OnChangeAbilitySpeed (float speed) {
            if (!active) {
                return;
            }
            animator.SetFloat("abilitySpeed", speed);
        }
        
        private void OnSpecialAction (string action) {
            if (!active) {
                return;
            }
            // The action string is used directly as an animator state name.
            Play(action);
        }
        
        private void OnSuccessAttack(GameCore.Multiplayer.HitResultTypes value) {
            if (!active) {
                return;
            }
            // A normal or critical success counts as a landed hit; every other result plays the miss
            // trigger.
            if (value == GameCore.Multiplayer.HitResultTypes.SuccessNormal || value == GameCore.Multiplayer.HitResultTypes.SuccessCritical) {
                animator.SetTrigger("hitSuccess");
                return;
            }
            animator.SetTrigger("hitMiss");
        }
        
        private void OnStunned (bool value) {
            if (!active) {
                return;
            }
            // Only the Maniac drives the stunned bool. A Survivor's stun reaches the animator
            // through the state parameter and Fall.
            if (playerObject.playerData.role == Role.Maniac) {
                animator.SetBool("stunned", value);
            }
        }
        
        private void OnAttack (GameInstance target) {
            if (!active) {
                return;
            }
            // Against a player target only the Maniac reacts: it builds a state name by appending
            // a number from the level's random source to "Attack0", and it sends a sound. Any
            // other target plays Slam for every role.
            if (target is PlayerObject) {
                if (playerObject.playerData.role == Role.Maniac) {
                    Play("Attack0" + LevelController.level.random.GetRandomFromRange(1, 3));
                    playerObject.soundStream.Send("open_window", 0);
                }
            } else {
                Play("Slam");
            }
        }
        
        private void OnHit (DamageType type) {
            if (!active) {
                return;
            }
            // A fallen or dead player gets activity Idle, so no activity animation keeps running
            // on the body.
            if (playerObject.state.value == PlayerState.Stunned || playerObject.state.value == PlayerState.Dead) {
                // Routed through OnChangeActivity, so this has an effect only for Survivors.
                OnChangeActivity(PlayerActivity.Idle);
            }
            // Invoke looks the method up by its name, so renaming PlaySoundScreamPain means this
            // string must change too. The pain sound starts half a second after the hit.
            Invoke("PlaySoundScreamPain", 0.5f);
            // Blood damage skips the particle step entirely. The sound above is still scheduled.
            if (type == DamageType.Blood) {
                return;
            }
            // The "G" format gives the enum member's name, for example Poison, which serves as
            // both the prefab name and the dictionary key.
            string particleName = type.ToString("G");
            GameObject currentParticle;
            if (!particles.ContainsKey(particleName)) {
                currentParticle = NGUITools.AddChild(gameObject, PrefabCollection.GetPrefab(particleName));
                // The particle is placed two units above the character's origin.
                currentParticle.transform.localPosition = Vector3.up * 2f;
                particles.Add(particleName, currentParticle);
            }
            currentParticle = particles[particleName];
            // Deactivating and then reactivating the cached instance starts it again for each hit
            // instead of spawning a new one.
            currentParticle.SetActive(false);
            currentParticle.SetActive(true);
        }
        
        private void OnScream(Scream scream) {
            if (!active) {
                return;
            }
            // Fear screams play the scream sound. Every other type plays the pain sound
            // immediately, unlike the delayed call in OnHit.
            if (scream.type == GameCore.Data.ScreamType.Fear) {
                PlaySoundScream();
            } else {
                PlaySoundScreamPain();
            }
        }
        
        private System.Collections.IEnumerator Fall() {
            Play("Fall");
            yield break;
        }
        
        /// <summary>
        /// For survivors, busy stays true from the Play call until the animator enters a transition
        /// on layer 0.
        /// </summary>
        private void Play(string state)
        {
            // Survivors set busy before the state starts, so the animator can block other actions
            // until the waiter clears it.
            if (!active) {
                return;
            }
            if (playerObject.playerData.role == Role.Survivor) {
                animator.SetBool("busy", true);
            }
            animator.Play(state);
            // Each Play starts its own waiter, so several can run at once. Every waiter ends on
            // the first frame in which layer 0 is in a transition.
            StartCoroutine(WaitForAnimationEnd());
        }
        
        public void PlayDeadAnim() {
            // Returns when layer 0 is already in Death, so repeated calls don't restart the death
            // animation.
            if (animator.GetCurrentAnimatorStateInfo(0).IsName("Death")) {
                return;
            }
            Play("Death");
        }
        
        private System.Collections.IEnumerator WaitForAnimationEnd() {
            // Checks once per frame. If layer 0 never enters a transition, the loop keeps running
            // and busy stays true.
            while (!animator.IsInTransition(0)) {
                yield return null;
            }
            if (playerObject.playerData.role == Role.Survivor) {
                animator.SetBool("busy", false);
            }
        }
        
        private void PlaySoundScreamPain() {
            // The character config, looked up by the player's characterId, chooses between the two
            // pain sounds through its isWoman flag.
            var characterConfig = Profile.Inst.value.Config.Characters[playerObject.playerData.characterId];
            playerObject.soundStream.Send(characterConfig.isWoman ? "enemy_colosseum_death_woman_1" : "enemy_colosseum_death2", 0);
            // Makes AudioManager's most recently used source positional at this character.
            AudioManager.AddSound3D(AudioManager.lastUsedSource, this.transform);
        }
        
        private void PlaySoundScream() {
            var characterConfig = Profile.Inst.value.Config.Characters[playerObject.playerData.characterId];
            playerObject.soundStream.Send(characterConfig.isWoman ? "enemy_colosseum_death_woman_2" : "Scream_Male_03", 0);
            AudioManager.AddSound3D(AudioManager.lastUsedSource, this.transform);
        }
    }
}
