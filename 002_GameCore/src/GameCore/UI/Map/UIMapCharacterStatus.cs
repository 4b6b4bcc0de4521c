/*
 * Drives one character's status row on the map. Init binds a MoveController, colours the name and
 * resets the icon. SwitchState records the previous and new PlayerState, then calls UpdateState,
 * which changes the icon sprite and shows the death bar only while the state is Locked. A change
 * between different sprites is animated with scale and colour tweens, a click sound and a delayed
 * sprite change. UpdateProgress fills the death bar from outside.
 */
using UnityEngine;
using GameCore.Common.AudioSystem;
using GameCore.Common.Game;
using GameCore.Common.Game.Controller;
using GameCore.Data;
using GameCore;
using Galvaro.Tools;
using System.Linq;

namespace GameCore.UI.Map {
    public class UIMapCharacterStatus : MonoBehaviour {
        public UI2DSprite icoState;
        public UI2DSprite deathProgress;
        public UILabel playerName;
        public const float darkValuePlayer = 0.15f;
        public const float darkValueAI = 0.3f;

        [Header(" == Перечень иконок состояния == ", order = 1)]
        public Sprite sprIcoNormal;
        public Sprite sprIcoWounded;
        public Sprite sprIcoStunned;
        public Sprite sprIcoLocked;
        public Sprite sprIcoDead;
        public Sprite sprIcoEcaped;
        public Sprite sprIcoDisconnected;

        /// <summary>
        /// Only SwitchState changes these two values. Both feed UpdateState: they decide whether
        /// the change animates and at which pitch the click plays.
        /// </summary>
        PlayerState previousState;
        PlayerState currentState;
        MoveController character;
        ConnectionCollector tails = new ConnectionCollector();

        TweenScale iconTsValue;
        TweenColor iconTcValue;

        /// <summary>
        /// The TweenScale is fetched lazily from icoState and then cached, so the tween components
        /// must sit on the same GameObject as the icon.
        /// </summary>
        TweenScale iconTs {
            get {
                if (iconTsValue == null) {
                    iconTsValue = icoState.GetComponent<TweenScale>();
                }
                return iconTsValue;
            }
        }

        TweenColor iconTc {
            get {
                if (iconTcValue == null) {
                    iconTcValue = icoState.GetComponent<TweenColor>();
                }
                return iconTcValue;
            }
        }

        public void Init(MoveController ch) {
            tails.Dispose();

            character = ch;

            // The local user's name is plain white. Other names get getDarkShade, which is read
            // after character is set, so the shade depends on this character.
            if (character.playerData.userId == Profile.Inst.value.UserId.value) {
                playerName.text = character.playerData.username;
                playerName.color = Color.white;
            } else {
                playerName.color = getDarkShade;
                playerName.text = character.playerData.username;
            }
            // Init does not reset previousState or currentState. UpdateState(false) therefore
            // shows the sprite for the stored currentState without animation, and
            // UpdateProgress(0) empties the bar.
            icoState.sprite2D = sprIcoNormal;
            icoState.color = getDarkShade;
            UpdateState(false);
            UpdateProgress(0);
        }

        public void SwitchState(PlayerState newState) {
            // A repeated state is ignored, so the tween and the sound do not replay.
            if (currentState == newState) {
                return;
            }

            previousState = currentState;
            currentState = newState;

            UpdateState();
        }

        void UpdateState(bool withAnimation = true) {
            var newIcon = getState(currentState);
            var lastIcon = getState(previousState);

            // States that map to the same sprite change without animation. For example, Normal and
            // any state without a case both give sprIcoNormal.
            if (newIcon == lastIcon) {
                withAnimation = false;
            }

            deathProgress.gameObject.SetActive(currentState == PlayerState.Locked);
            if (withAnimation) {
                iconTc.from = getDarkShade;
                iconTc.to = Color.white;
                GalvaroTweensAnimator.PlayFormStart(iconTs, iconTc);
                // RenewIcon swaps the sprite after 0.5 / 2 / 2 = 0.125 s, partway into the tweens,
                // rather than at once.
                Invoke("RenewIcon", 0.5f / 2 / 2);
                AudioManager.Play("menu_click");
                // The enums are compared by their underlying values: a move to a higher value
                // plays the click at pitch 0.65, and a move to a lower one at 1.5. The pitch is
                // set after Play, so it applies to whatever lastUsedSource holds at that moment.
                var isGettingWorse = currentState > previousState;

                if (isGettingWorse) {
                    AudioManager.lastUsedSource.pitch = 0.65f;
                } else {
                    AudioManager.lastUsedSource.pitch = 1.5f;
                }
            } else {
                icoState.sprite2D = newIcon;
            }
        }

        /// <summary>
        /// currentState is read when the call runs, so if the state changed again within the 0.125
        /// s delay, the latest state is shown.
        /// </summary>
        void RenewIcon() {
            icoState.sprite2D = getState(currentState);
        }

        public void UpdateProgress(float progress) {
            deathProgress.fillAmount = progress;
            // Alpha runs from 0.25 at progress 0 to 1 at progress 1. For example, 0.5 gives 0.25 +
            // 0.375 = 0.625.
            deathProgress.alpha = 0.25f + 0.75f * progress;
        }

        /// <summary>
        /// Color.black has alpha 1, so both blends stay opaque. A character whose playerObject is
        /// not LevelController.me gives (0.7, 0.7, 0.7, 1), while LevelController.me gives (0.85,
        /// 0.85, 0.85, 1). With no character bound, the result is plain white.
        /// </summary>
        public Color getDarkShade {
            get {
                if (character == null) {
                    return Color.white;
                }

                var c = character.playerObject;
                if (c!=LevelController.me) {
                    return Color.white * 0.7f + Color.black * darkValueAI;
                }
                return Color.white * 0.85f + Color.black * darkValuePlayer;
            }
        }

        /// <summary>
        /// Any PlayerState without a case falls back to sprIcoNormal.
        /// </summary>
        public Sprite getState(PlayerState ps) {
            switch (ps) {
                default: {
                    return sprIcoNormal;
                }
                case PlayerState.Normal: {
                    return sprIcoNormal;
                }
                case PlayerState.Wounded: {
                    return sprIcoWounded;
                }
                case PlayerState.Stunned: {
                    return sprIcoStunned;
                }
                case PlayerState.Locked: {
                    return sprIcoLocked;
                }
                case PlayerState.Dead: {
                    return sprIcoDead;
                }
                case PlayerState.Escaped: {
                    return sprIcoEcaped;
                }
                case PlayerState.Disconnected: {
                    return sprIcoDisconnected;
                }
            }
        }
    }//класс UIMapCharacterStatus
}
