/*
 * Runs the bottom strip of the map UI: items, observer switch buttons and, for survivors, a
 * heartbeat icon driven by the observed survivor's fear. Init sets visibility by role and, for
 * survivors, swaps to the observer controls when the local player goes inactive. Update recomputes
 * the beat's period and scale every frame and passes them to UpdateHeartBeat, which advances the
 * tween and plays the sound itself.
 */
namespace GameCore.UI.Map
{
    using GameCore.Common;
    using GameCore.Common.AudioSystem;
    using GameCore.Data;
    using GameCore.UI.Map.Abilities;
    using Galvaro.Tools;
    using UnityEngine;

    public class UIMapBottomLine : MonoBehaviour
    {
        public UIItems Items;
        public UI2DSprite sprSurvivalHeartbit;
        public UI2DSprite sprSurvivalEye;
        public UI2DSprite sprSurvivalEyeTemp;
        public UI2DSprite sprManiacEyeTemp;
        public GameObject eyeObserver;
        public GameObject objCatchedText;
        public UIButton btnSwitch;
        public UIButton btnSwitchSurvivor;
        public UIButton btnSwitchManiac;
        public GalvaroSimpleButton btnSwitchObserverChar;

        private bool useHeart;
        private const float minHeartbit = 0.25f;
        private const float maxHeartbit = 2;
        private const float minHeartbitAmplitude = 1.3f;
        private const float maxHeartbitAmplitude = 1.1f;
        private bool isHeartBeat;
        private float currentHeartFactor;
        private bool isAudioPlayd;

        public static UIMapBottomLine inst
        {
            get
            {
                return StateMachine.PanelPool.Get<UIMap>().GetComponent<UIMapBottomLine>();
            }
        }

        public void Init(bool isSurvival)
        {
            useHeart = isSurvival;

            objCatchedText.SetActive(isSurvival);
            sprSurvivalHeartbit.gameObject.SetActive(useHeart);
            sprSurvivalEye.gameObject.SetActive(false);
            eyeObserver.SetActiveSafe(false);
            Items.SetActiveSafe(true);

            Items.ClearItem();
            Items.Init();
            
            if (isSurvival)
            {
                // When the local survivor goes inactive, the relay player is mixed, the observer
                // eye shows, and the joystick and items hide; turning active restores that
                // visibility.
                LevelController.me.isActive.Bind(active =>
                {
                    if (!active)
                    {
                        LevelController.instance.MixRelayPlayer();
                    }

                    eyeObserver.SetActiveSafe(!active);
                    UIMap.inst.joystick.SetActiveSafe(active);
                    Items.SetActiveSafe(active);
                }).AddTo(LevelController.me.tails);
            }
        }

        private void Awake()
        {
            // Three of the four switch buttons cycle through survivors; only btnSwitchManiac
            // cycles through maniacs.
            btnSwitch.onClick.Add(new EventDelegate(() =>
            {
                AudioManager.Play("menu_click");
                LevelController.instance.ShowNextPlayer(Role.Survivor);
            }));

            btnSwitchSurvivor.onClick.Add(new EventDelegate(() =>
            {
                AudioManager.Play("menu_click");
                LevelController.instance.ShowNextPlayer(Role.Survivor);
            }));

            btnSwitchManiac.onClick.Add(new EventDelegate(() =>
            {
                AudioManager.Play("menu_click");
                LevelController.instance.ShowNextPlayer(Role.Maniac);
            }));

            btnSwitchObserverChar.onClick.Add(new EventDelegate(() =>
            {
                AudioManager.Play("menu_click");
                LevelController.instance.ShowNextPlayer(Role.Survivor);
            }));

            // The two temp eye sprites show only when isReleaseVersion is false.
            sprSurvivalEyeTemp.gameObject.SetActive(!ActionManager.Instance.isReleaseVersion);
            sprManiacEyeTemp.gameObject.SetActive(!ActionManager.Instance.isReleaseVersion);
        }

        private void Update()
        {
            var observateController = LevelController.instance.cameraController.currentPlayer;

            if (observateController != null && observateController.playerData.role == Role.Survivor)
            {
                bool isWatchingSelf = observateController == LevelController.instance.characterController;

                if (useHeart)
                {
                    // At fear 0.1 or below, UpdateHeartBeat is not called, so the beat keeps its
                    // phase. Calmness is 1 - fear: fear 0.6 gives a period of 0.25 + 1.75 × 0.4 =
                    // 0.95 s and a scale of 1.3 - 0.2 × 0.4 = 1.22, so more fear means a faster,
                    // larger beat. Fear 1 gives calmness 0, which passes false and lets the beat
                    // wind down.
                    if (observateController.playerObject.fear.value > 0.1f)
                    {
                        var calmness = 1 - observateController.playerObject.fear.value;
                        float heartbitTime = minHeartbit + (maxHeartbit - minHeartbit) * calmness;
                        var amplitude = minHeartbitAmplitude + (maxHeartbitAmplitude - minHeartbitAmplitude) * calmness;
                        sprSurvivalHeartbit.GetComponent<TweenScale>().duration = heartbitTime;
                        sprSurvivalHeartbit.GetComponent<TweenScale>().to = Vector3.one * amplitude;
                        // The tween beats only in the normal and adrenaline states.
                        UpdateHeartBeat(calmness > 0 && observateController.playerObject.CheckState(PlayerState.Normal, PlayerState.Adrenaline));
                    }
                }

                // The caught text is hidden whenever a survivor is observed, and the heart's
                // visibility follows useHeart.
                objCatchedText.SetActive(false);
                sprSurvivalHeartbit.gameObject.SetActive(useHeart);

                if (!isWatchingSelf)
                {
                    UIMapTopLine.inst.SetStatus(string.Format("Вы наблюдаете за игроком {0}", observateController.playerData.username), 0.075f);
                }
            }
        }

        /// <summary>
        /// currentHeartFactor is the tween phase from 0 to 1, advanced by deltaTime over the
        /// period. While beating, it wraps with modulo, so 1.02 becomes 0.02. Once beating stops,
        /// the current cycle finishes and the phase stays at 0, which halts updates until beating
        /// resumes.
        /// </summary>
        private void UpdateHeartBeat(bool isState)
        {
            isHeartBeat = isState;
            if (isHeartBeat || currentHeartFactor != 0)
            {
                currentHeartFactor += Time.deltaTime / sprSurvivalHeartbit.GetComponent<TweenScale>().duration;
                if (currentHeartFactor > 1)
                {
                    if (isHeartBeat)
                        currentHeartFactor %= 1;
                    else
                        currentHeartFactor = 0;

                    isAudioPlayd = false;
                }
                else if (!isAudioPlayd && currentHeartFactor >= .2f)
                {
                    isAudioPlayd = true;
                    if (sprSurvivalHeartbit.gameObject.activeSelf)
                    {
                        if (!LevelController.instance.preparingToStart.value)
                            AudioManager.Play("heartbeat");

                        // Pitch falls as the period grows: 0.95 s gives 3.29 - 1.083 = 2.207, and
                        // 2 s gives about 1.01.
                        AudioManager.lastUsedSource.pitch = sprSurvivalHeartbit.GetComponent<TweenScale>().duration * -1.14f + 3.29f;
                    }
                }
                sprSurvivalHeartbit.GetComponent<TweenScale>().Sample(currentHeartFactor, true);
            }
        }
    }
}
