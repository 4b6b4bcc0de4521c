/*
 * One slot in the reward grid, reused each time the popup opens. The stat form of Init shows an
 * icon chosen by id with the exp as its value, and a tap opens a progress tooltip with the stored
 * exp and gold. Init(stepNum) turns the slot into the larger rating slot, and a tap then shows a
 * speech tooltip with thisDescription. Both forms start with ResetItem, so changes made by the
 * other form don't carry over. Both pop in after startDelay + delay × stepNum.
 */
using GameCore.Common;
using GameCore.Common.AudioSystem;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.Rewards {
    public class UIRewards_Element : MonoBehaviour {
        public const float duration = 0.5f;
        public const float delay = 0.4f;

        public const float startDelay = 0.4f;
        public UI2DSprite blackout;
        public UI2DSprite sprIcon;

        public UILabel labelValue;
        public UILabel rankValue;

        private int expCount;
        private int goldCount;

        /// <summary>
        /// This holds the tooltip text. The five-argument Init sets it for stat slots, and
        /// UIRewards sets it for the rating slot.
        /// </summary>
        public string thisDescription = string.Empty;

        public void Init(int iconId, int exp, int gold, string description, int stepNum) {
            // The rating form of Init turns this dark overlay off again.
            blackout.SetActiveSafe(true);

            thisDescription = description;

            Init(iconId, exp, gold, string.Empty, description, stepNum);
        }

        public void Init(int iconId, int exp, int gold, string rankText, string description, int stepNum) {
            ResetItem();

            gameObject.SetActiveSafe(true);
            sprIcon.transform.localPosition = new Vector3(0, 20, 0);
            sprIcon.sprite2D = ResourceCollection.MainResourcesCollection.GetReward_Icon(iconId);
            labelValue.enabled = true;
            labelValue.text = string.Empty + exp;
            rankValue.text = rankText;

            var _scale = gameObject.GetComponent<TweenScale>();
            if (_scale != null) {
                _scale.SetNull();
                // Staggers the slots. For example, step 3 starts at 0.4 + 0.4 × 3 = 1.6 s, and the
                // click sound is scheduled for the same moment.
                _scale.delay = startDelay + delay * stepNum;
                _scale.duration = duration;
                _scale.PlayFormStart();
                AudioManager.Play("skill_click", _scale.delay);
            }

            expCount = exp;
            goldCount = gold;

            // The handlers are cleared before adding, so a reused slot doesn't collect one handler
            // per showing.
            GetComponent<GalvaroSimpleButton>().onClick.Clear();
            EventDelegate.Add(GetComponent<GalvaroSimpleButton>().onClick, OnPressFrame);
        }

        /// <summary>
        /// Restores the stat-slot layout, value colour and default frame. The frame sprite is read
        /// from the popup, so UIRewards must be reachable through the panel pool.
        /// </summary>
        public void ResetItem() {
            GetComponent<GalvaroSimpleButton>().onClick.Clear();
            sprIcon.width = 140;
            sprIcon.height = 140;
            sprIcon.transform.localPosition = new Vector3(0f, 20f);
            rankValue.transform.localPosition = new Vector3(0f, -5f);
            labelValue.transform.localPosition = new Vector3(0f, (-61.5f));
            GetComponent<UI2DSprite>().sprite2D = UIRewards.instance.bgIconFrame;
            labelValue.color = Color.white;
        }

        public void Init(int stepNum) {
            ResetItem();
            sprIcon.width = 160;
            sprIcon.height = 160;
            sprIcon.transform.localPosition = Vector3.zero;

            blackout.SetActiveSafe(false);

            gameObject.SetActiveSafe(true);

            sprIcon.sprite2D = null;
            // The shift is applied to the position ResetItem just set, so the label lands at x =
            // 47 every time instead of drifting further right.
            labelValue.transform.localPosition += Vector3.right * 47;
            labelValue.text = string.Empty;
            rankValue.text = string.Empty;

            var _scale = gameObject.GetComponent<TweenScale>();
            if (_scale != null) {
                _scale.SetNull();
                _scale.delay = startDelay + delay * stepNum;
                _scale.duration = duration;
                _scale.PlayFormStart();
                AudioManager.Play("skill_click", _scale.delay);
            }

            GetComponent<GalvaroSimpleButton>().onClick.Clear();
            EventDelegate.Add(GetComponent<GalvaroSimpleButton>().onClick, OnPressRatingFrame);
        }

        public void SetNull() {
            gameObject.SetActiveSafe(false);
        }

        private void OnPressRatingFrame() {
            TooltipManager.instance.SetSpeachText(gameObject, thisDescription, 5, TooltipManager.BubbleDir.Up_HorizontalAuto,
                Vector3.up * 75,true);
        }

        private void OnPressFrame() {
            TooltipManager.instance.SetProgressText(gameObject, thisDescription, expCount,
                Vector3.up * 75, goldCount);
        }
    }
}
