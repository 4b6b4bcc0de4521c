/*
 * Shows one role's rating in the reward popup and animates any change. Prepare records the
 * character's rank and draws it. Init acts only when the given role matches this element's role;
 * it then reads the new rank from the profile. If the rank changed, it plays the win or lose glow
 * animation, whose bang callback redraws the label at the new rank. It then re-runs Init after 0.8
 * s through ReInit, which finds no change and just redraws.
 */
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.Rewards {
    public class UIRewardsRangElement : MonoBehaviour {
        [SerializeField] private bool isManiak;
        public Sprite sprWinState;
        public Sprite sprLoseState;
        public Sprite sprMainWin;
        public Sprite sprMainLose;

        [SerializeField] private UILabel labelRank;

        [SerializeField] private List<GalvaroAnimationGlowSparks> winAnimationList;
        [SerializeField] private List<GalvaroAnimationGlowSparks> loseAnimationList;

        /// <summary>
        /// previousRank is the rank last seen, and currentRank is the base for the delta and the
        /// thresholds. DrawValues sets both to the same value.
        /// </summary>
        private int previousRank = -1;
        public int newRank = -1;
        private int currentRank = -1;

        private bool lastIsManiakReward;
        private bool lastIsWin;
        private int lastCharId;

        public void Prepare(int charId) {
            DrawValues(Profile.Inst.value.Characters.Get(charId).Rank.value);
        }

        private void DrawValues() {
            DrawValues(previousRank);
        }

        private void DrawValues(int rank) {
            currentRank = rank;
            previousRank = rank;
            labelRank.text = rank.ToString();
        }

        /// <summary>
        /// The arguments are stored even when the role doesn't match, so ReInit can repeat the
        /// exact call.
        /// </summary>
        public void Init(bool isManiakReward, bool isWin, int charId) {
            lastIsManiakReward = isManiakReward;
            lastIsWin = isWin;
            lastCharId = charId;

            if (isManiakReward != isManiak) {
                return;
            }

            newRank = Profile.Inst.value.Characters.Get(charId).Rank.value;

            if (newRank < previousRank) {
                loseAnimationList[0].Play();
                loseAnimationList[0].actionOnBang = DrawValues;
                previousRank = newRank;
            }
            else if (newRank > previousRank) {
                winAnimationList[0].Play();
                winAnimationList[0].actionOnBang = DrawValues;
                previousRank = newRank;
            }
            else {
                DrawValues();
                return;
            }

            Invoke("ReInit", 0.8f);
        }

        /// <summary>
        /// Read this before the animation's bang or ReInit: both call DrawValues, which moves
        /// currentRank to the new rank and makes the delta 0.
        /// </summary>
        public int GetRankDelta() {
            return newRank - currentRank;
        }

        /// <summary>
        /// The thresholds step with the starting rank. Rank 10 or below gives 0/500/1000 for
        /// min/max/max2, ranks 11 to 50 give 500/1000/2000, and ranks above 50 give 1000/1500/3000.
        /// </summary>
        public int GetMinExp() {
            return currentRank > 10 ? (currentRank > 50 ? 1000 : 500) : 0;
        }

        public int GetMaxExp() {
            return currentRank > 10 ? ((currentRank > 50) ? 1500 : 1000) : 500;
        }

        public int GetMax2Exp() {
            return currentRank > 10 ? ((currentRank > 50) ? 3000 : 2000) : 1000;
        }

        private void ReInit() {
            Init(lastIsManiakReward, lastIsWin, lastCharId);
        }
    }
}
