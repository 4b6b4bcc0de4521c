/*
 * Pre-match countdown overlay. InitScreen runs the callback at once when the level's start timer
 * is zero or less; otherwise it sets the role message and starts the countdown. Update then counts
 * timerToStart down each frame and refreshes the label with a heartbeat and a scale pulse on each
 * whole-second change. When the timer reaches zero, the center tween plays and the callback runs
 * once. The center tween's finish handler then resets the tweens and hides the screen.
 */
using System;
using GameCore.Common.AudioSystem;
using static GameCore.Common.StateMachine;
using GameCore.UI.Common;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.Lobby
{
    public class UIPrepareToStart : MonoBehaviour, IUIRootNode
    {
        public static UIPrepareToStart instance
        {
            get
            {
                return PanelPool.Get<UIPrepareToStart>();
            }
        }

        private System.Action _callback;

        private const float timerStartValue = 5f;

        public TweenAlpha bgTween;
        public TweenAlpha centerTween;
        public GameObject panelPrepare;
        public UILabel labelPrepare;
        public GameObject objTimerAnchor;
        public UILabel labelTimer;

        private float timerToStart = 0f;
        /// <summary>
        /// The last whole second written to the label; it starts at 0 so the first frame writes the
        /// full value.
        /// </summary>
        private int currentTimerLabel = 0;

        public void InitScreen(bool isPlayerManiak, System.Action callback)
        {
            if (LevelController.me.startTimer.value <= 0)
            {
                callback();
                return;
            }
            _callback = callback;
            currentTimerLabel = 0;
            objTimerAnchor.SetActiveSafe(false);
            // Role messages in Russian, one for the maniac and one for survivors.
            labelPrepare.text = isPlayerManiak ? "Поймай всех выживших!" : "Прячься! Найди выход!";
            SetTimerStart();
        }

        private void Update()
        {
            UpdateStartTimer();
            CheckTimerToStart();
        }

        private void UpdateStartTimer()
        {
            // The cast truncates, so 3.4 shows as 3.
            int intTimer = (int)timerToStart;
            // When the second changes, the label pulses and the beat plays once, and the new
            // number is written 0.2 s later. The enabled check stops this from retriggering while
            // the pulse runs.
            if (intTimer < currentTimerLabel)
            {
                if (!labelTimer.GetComponent<TweenScale>().enabled)
                {
                    AudioManager.Play("heartbeat");
                    GalvaroTweensAnimator.PlayFormStart(labelTimer.GetComponent<TweenScale>());
                    Invoke("UpdateStartTimerForce", 0.2f);
                }
            }
            else
            {
                UpdateStartTimerForce();
            }
        }

        private void UpdateStartTimerForce()
        {
            int intTimer = (int)timerToStart;
            currentTimerLabel = intTimer;
            labelTimer.text = intTimer.ToString();
        }

        private void SetTimerStart()
        {
            // Adding 0.99 keeps each number on screen for a full second: a 5 s timer becomes 5.99,
            // so 5 shows first and 0 shows during the last 0.99 s.
            timerToStart = LevelController.me.startTimer.value + 0.99f;
            objTimerAnchor.SetActiveSafe(true);
            GalvaroTweensAnimator.PlayFormStart(objTimerAnchor.GetComponent<TweenAlpha>());
            panelPrepare.SetActive(true);
            var panelTween = labelPrepare.transform.parent.GetComponent<TweenAlpha>();
            // After its own delay, the prepare panel fades out over the rest of the countdown.
            panelTween.duration = timerToStart - panelTween.delay;
            // Handlers are added only once, since the screen is reused across matches.
            if (panelTween.onFinished.Count == 0)
                panelTween.onFinished.Add(new EventDelegate(delegate
                {
                    panelPrepare.SetActive(false);
                }));

            if (centerTween.onFinished.Count == 0)
                centerTween.onFinished.Add(new EventDelegate(delegate
                {
                    centerTween.ResetToBeginning();
                    bgTween.ResetToBeginning();
                    gameObject.SetActive(false);
                }));
            GalvaroTweensAnimator.PlayFormStart(panelTween);
            gameObject.SetActive(true);
            bgTween.ResetToBeginning();
            // The background fades over the whole countdown.
            bgTween.duration = timerToStart;
            bgTween.PlayForward();
        }

        private void CheckTimerToStart()
        {
            // The countdown has already finished or was never started.
            if (timerToStart <= 0)
            {
                return;
            }

            timerToStart -= Time.deltaTime;
            if (timerToStart <= 0)
            {
                centerTween.PlayForward();
                if (_callback != null)
                {
                    _callback();
                }

                // Cleared so the callback cannot run again.
                _callback = null;
            }
        }
    }
}
