/*
 * Builds and fills the end-of-match reward popup. Awake clones the prefab slot into an eight-slot
 * grid and wires the close button. Init reads the player's result from LevelController and fills
 * one slot for each stat of the player's role that paid out. It then sets the titles, background,
 * colours and sound from the end reason, the escaped count and the win flag, and starts the exp
 * and gold counters. The next free slot becomes the rating slot, driven by the two rank elements.
 * The rank delta is measured against the rank that Prepare recorded, so Prepare has to run before
 * the profile's rank changes for the match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore.Data;
using GameCore.UI.CharacterSelection;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.Rewards {
    public class UIRewards : MonoBehaviour, GameCore.UI.Common.IUIPopUpWindow {
        public TweenAlpha blackBackTA;
        public UI2DSprite sprBackground;
        public UI2DSprite silverClock, goldClock;

        public UILabel
            labelTitle,
            labelTitleSecond,
            labelDailyGold,
            labelTime;

        /// <summary>
        /// Init sets the emission of each of these particle systems to zero through ResetParticles
        /// every time the popup opens.
        /// </summary>
        public List<ParticleSystem> listOfRewardParticles = new List<ParticleSystem>();

        public GameObject prefabRewardElement;
        public TweenValue rewardTV;
        public TweenScale rewardTS;
        public TweenValue rewardGoldTV;
        public TweenScale rewardGoldTS;

        public GalvaroSimpleButton btnClose;

        public Sprite sprBackSurvivalsWin, sprBackSurvivalsLose, sprBackManiakWin, sprBackManiakLose;
        public Sprite bgIconFrame;

        public Color titleColorWin, titleColorLose;

        [SerializeField] private UIRewardsRangElement survivalRang;
        [SerializeField] private UIRewardsRangElement maniakRang;

        /// <summary>
        /// This is the character id of the result last shown, or -1 until Init runs. The close
        /// button reads it to pick the role for character selection.
        /// </summary>
        private int charId = -1;

        /// <summary>
        /// Init calls Awake directly. This flag keeps a second call, or Unity's own call, from
        /// cloning another seven slots.
        /// </summary>
        private bool isAwaked;

        /// <summary>
        /// Slot 0 is the prefab itself and slots 1 to 7 are its clones, in row order. Stats fill
        /// the slots from the front, and the rating slot takes the next free index.
        /// </summary>
        private List<UIRewards_Element> listOfElements = new List<UIRewards_Element>();

        /// <summary>
        /// This is looked up through the panel pool on every access, not cached.
        /// </summary>
        public static UIRewards instance {
            get { return GameCore.Common.StateMachine.PanelPool.GetPopup<UIRewards>(); }
        }

        private void Awake() {
            if (isAwaked) {
                return;
            }

            isAwaked = true;

            listOfElements.Add(prefabRewardElement.GetComponent<UIRewards_Element>());

            // Lays out 4 columns by 2 rows, 185 units apart, skipping (0,0), where the prefab
            // sits. For example, i=2, j=1 lands at the prefab position plus (370, -185). The grid
            // holds 8 slots in all, enough for the six stats a role can show plus the rating slot.
            for (var j = 0; j < 2; j++) {
                for (var i = 0; i < 4; i++) {
                    if (j + i == 0) continue;
                    UIRewards_Element _element = NGUITools
                        .AddChild(prefabRewardElement.transform.parent.gameObject, prefabRewardElement)
                        .GetComponent<UIRewards_Element>();
                    _element.transform.localPosition = prefabRewardElement.transform.localPosition +
                                                       Vector3.right * i * 185 +
                                                       Vector3.down * j * 185;
                    listOfElements.Add(_element);
                }
            }

            // Goes back to character selection for the role of the character whose result was
            // shown, hides this popup, then unlocks the level-up screen and runs it.
            EventDelegate.Add(btnClose.onClick,
                () => {
                    GameCore.Common.AudioSystem.AudioManager.Play("menu_click");
                    UICharacterSelection.instance.InitScreen(GameCore.Data.Profile.Inst.value.Characters.Get(charId)
                        .Role);
                    gameObject.SetActiveSafe(false);

                    GameCore.UI.LevelUp.UILevelUp.locked = false;
                    GameCore.UI.LevelUp.UILevelUp.instance.Init();
                    return;
                }
            );
        }

        /// <summary>
        /// Stores the character's current rank in both rank elements and draws it. The delta shown
        /// later is newRank minus this stored value.
        /// </summary>
        public void Prepare(int charId) {
            survivalRang.Prepare(charId);
            maniakRang.Prepare(charId);
        }

        public void Init() {
            // Called directly so the slot grid exists even if Init runs before Unity has woken
            // this object.
            Awake();
            ResetParticles();
            GameCore.UI.Common.UIDialogs.inst.ForcedFinish(); // форсирование окончания диалогов
            PlayerData pData = LevelController.me.playerData;

            charId = pData.characterId;

            bool _isManiak = pData.role == Role.Maniac;

            // Hides every slot left from an earlier showing. Only the slots filled below become
            // active again.
            foreach (var element in listOfElements) {
                element.SetNull();
            }

            int dropListCounter = 0;
            var _gameResult = LevelController.gameResult;
            var _stats = _gameResult.Stats;
            // The totals are summed over every entry in Stats, not only the six picked below. They
            // drive the two counters and the close button's text.
            var sumExp = _stats.Sum(val => val.Value.Exp);
            var sumGold = _stats.Sum(val => val.Value.Gold);
            var _escapedSurvivors = LevelController.level.escapedSurvivors.value;

            // Each role shows its own six stat keys in a fixed order. AddStat skips stats with
            // neither exp nor gold, so the filled slots stay packed from slot 0 with no gaps.
            if (!_isManiak) {
                AddStat(7, _stats[3], "Починено генераторов", ref dropListCounter);
                AddStat(6, _stats[1], "Вылечено союзников", ref dropListCounter);
                AddStat(9, _stats[2], "Спасено союзников", ref dropListCounter);
                AddStat(17, _stats[4], "Открыто ворот", ref dropListCounter);
                AddStat(10, _stats[6], "Убежало союзников", ref dropListCounter);
                AddStat(8, _stats[5], "Убежал успешно", ref dropListCounter);
            }
            else {
                AddStat(2, _stats[101], "Ранено выживших", ref dropListCounter);
                AddStat(3, _stats[102], "Поймано выживших", ref dropListCounter);
                AddStat(1, _stats[103], "Убито выживших", ref dropListCounter);
                AddStat(13, _stats[104], "Сломано дверей", ref dropListCounter);
                AddStat(14, _stats[105], "Сломано генераторов", ref dropListCounter);
                AddStat(8, _stats[106], "Полная победа", ref dropListCounter);
            }

            bool isWin = _gameResult.Win;
            var _endGameReason = (GameSimulation.Core.EndGameReason) _gameResult.Reason;

            if (_isManiak) {
                switch (_endGameReason) {
                    case GameSimulation.Core.EndGameReason.PlayerLeft:
                        labelTitle.text = "Вы вышли";
                        labelTitleSecond.text = string.Empty;
                        break;
                    case GameSimulation.Core.EndGameReason.NoAliveSurvivors:
                        // The titles depend on how many survivors escaped, from 0 to 4. Any other
                        // count, and any end reason not handled here, leaves the titles unchanged.
                        switch (_escapedSurvivors) {
                            case 0:
                                labelTitle.text = "Вы убили всех!";
                                labelTitleSecond.text = "Да пребудет с вами зло";
                                break;
                            case 1:
                                labelTitle.text = "Вы поймали трех выживших";
                                labelTitleSecond.text = "Но один выживший спасся";
                                break;
                            case 2:
                                labelTitle.text = "Вы поймали двух выживших";
                                labelTitleSecond.text = "Но два выживших спаслись";
                                break;
                            case 3:
                                labelTitle.text = "Вы убили одного выжившего";
                                labelTitleSecond.text = "Но три выживших спаслись";
                                break;
                            case 4:
                                labelTitle.text = "Вы упустили всех";
                                labelTitleSecond.text = "Плохая охота сегодня";
                                break;
                        }

                        break;
                }

                if (isWin) {
                    sprBackground.sprite2D = sprBackManiakWin;
                }
                else {
                    sprBackground.sprite2D = sprBackManiakLose;
                }
            }
            else {
                switch (_endGameReason) {
                    case GameSimulation.Core.EndGameReason.PlayerLeft:
                        labelTitle.text = "Вы вышли";
                        labelTitleSecond.text = string.Empty;
                        break;
                    case GameSimulation.Core.EndGameReason.ManiacLeft:
                        labelTitle.text = "Маньяк ушел";
                        labelTitleSecond.text = string.Empty;
                        break;
                    case GameSimulation.Core.EndGameReason.Escaped:
                        labelTitle.text = "Вы спаслись!";
                        // The player is one of the escaped, so subtracting one counts allies only.
                        // For example, 3 escaped gives case 2. With no escaped allies the second
                        // line is cleared.
                        switch (_escapedSurvivors - 1) {
                            case 1:
                                labelTitleSecond.text = "И один ваш союзник тоже";
                                break;
                            case 2:
                                labelTitleSecond.text = "И два ваших союзника тоже";
                                break;
                            case 3:
                                labelTitleSecond.text = "И все ваши союзники тоже";
                                break;
                            default:
                                labelTitleSecond.text = string.Empty;
                                break;
                        }

                        break;
                    case GameSimulation.Core.EndGameReason.Dead:
                        labelTitle.text = "Вас убили";
                        // The player did not escape here, so the escaped count is used as it is.
                        switch (_escapedSurvivors) {
                            case 1:
                                labelTitleSecond.text = "Но один ваш союзник спасся";
                                break;
                            case 2:
                                labelTitleSecond.text = "Но два ваших союзника спаслись";
                                break;
                            case 3:
                                labelTitleSecond.text = "Но трое ваших союзников спаслись";
                                break;
                            default:
                                labelTitleSecond.text = string.Empty;
                                break;
                        }

                        break;
                }

                if (isWin) {
                    sprBackground.sprite2D = sprBackSurvivalsWin;
                }
                else {
                    sprBackground.sprite2D = sprBackSurvivalsLose;
                }
            }

            if (isWin) {
                labelTitle.color = titleColorWin;
                labelTitleSecond.color = titleColorWin;
                GameCore.Common.AudioSystem.AudioManager.Play("reward_win");
            }
            else {
                labelTitle.color = titleColorLose;
                labelTitleSecond.color = titleColorLose;

                GameCore.Common.AudioSystem.AudioManager.Play("reward_lose2");
            }

            // The exp and gold counters both tween from 0 up to their totals, starting after 0.4
            // s.
            rewardTV.from = 0;
            rewardTV.to = sumExp;
            rewardTV.delay = 0.4f;
            rewardTV.PlayFormStart();
            rewardTS.SetNull();

            rewardGoldTV.from = 0;
            rewardGoldTV.to = sumGold;
            rewardGoldTV.delay = 0.4f;
            rewardGoldTV.PlayFormStart();
            rewardGoldTS.SetNull();

            // The popup is activated only after the texts and sprites are set, and before the
            // intro tweens start.
            GameCore.Common.StateMachine.Instance.ActivatePopup(typeof(UIRewards));

            sprBackground.GetComponent<TweenScale>().PlayFormStart();
            blackBackTA.PlayFormStart();

            var _btnScale = btnClose.GetComponent<TweenScale>();
            // The close button scales in only after the exp counter finishes, at its delay plus
            // its duration.
            _btnScale.delay = rewardTV.delay + rewardTV.duration;
            _btnScale.PlayFormStart();

            // The label reads "Далее" when the match gave neither exp nor gold. Otherwise it shows
            // the claim-reward text.
            btnClose.transform.GetChild(0).GetComponent<UILabel>().text =
                sumExp <= 0 && sumGold <= 0 ? "Далее" : "Забрать награду";


            // The rating slot takes the first index after the stats. For example, with four
            // paid-out stats it is slot 4, and it pops in one step after the last stat.
            listOfElements[dropListCounter].Init(dropListCounter);
            // Both rank elements get Init, but each returns early unless the role matches its own,
            // so only one of them animates.
            survivalRang.Init(_isManiak, isWin, charId);
            maniakRang.Init(_isManiak, isWin, charId);

            int rankDelta = 0;

            // A positive delta shows the win frame, the win icon and a green "+N". A negative
            // delta shows the lose frame, the lose icon and a red value. Zero keeps the default
            // frame from ResetItem, uses the lose icon and hides the value label.
            if (!_isManiak) {
                rankDelta = survivalRang.GetRankDelta();
                listOfElements[dropListCounter].sprIcon.sprite2D = rankDelta <= 0
                    ? survivalRang.sprLoseState
                    : survivalRang.sprWinState;

                if (rankDelta > 0) {
                    listOfElements[dropListCounter].GetComponent<UI2DSprite>().sprite2D = survivalRang.sprMainWin;
                }
                else if (rankDelta < 0) {
                    listOfElements[dropListCounter].GetComponent<UI2DSprite>().sprite2D = survivalRang.sprMainLose;
                }

                bool isPozitive = rankDelta >= 0;

                listOfElements[dropListCounter].labelValue.text = rankDelta.ToString();
                listOfElements[dropListCounter].labelValue.enabled = rankDelta != 0;
                listOfElements[dropListCounter].labelValue.text =
                    isPozitive ? "+" + rankDelta : rankDelta.ToString();
                listOfElements[dropListCounter].labelValue.color = isPozitive ? Color.green : Color.red;

                listOfElements[dropListCounter].rankValue.text = string.Empty + survivalRang.newRank;

                // maxRank is true only when the new rank is 100 and the rank did not change in
                // this match.
                SendMessageRang(dropListCounter, rankDelta, survivalRang.GetMinExp(), survivalRang.GetMaxExp(),
                    survivalRang.GetMax2Exp(), survivalRang.newRank == 100 && rankDelta == 0);
            }
            else {
                // This follows the same display rules as the survivor branch, taking its icons,
                // rank and thresholds from the maniac rank element.
                rankDelta = maniakRang.GetRankDelta();
                if (rankDelta > 0) {
                    listOfElements[dropListCounter].GetComponent<UI2DSprite>().sprite2D = survivalRang.sprMainWin;
                }
                else if (rankDelta < 0) {
                    listOfElements[dropListCounter].GetComponent<UI2DSprite>().sprite2D = survivalRang.sprMainLose;
                }

                bool isPozitive = rankDelta >= 0;
                listOfElements[dropListCounter].sprIcon.sprite2D = rankDelta <= 0
                    ? maniakRang.sprLoseState
                    : maniakRang.sprWinState;


                listOfElements[dropListCounter].labelValue.enabled = rankDelta != 0;
                listOfElements[dropListCounter].labelValue.text =
                    isPozitive ? "+" + rankDelta : rankDelta.ToString();
                listOfElements[dropListCounter].labelValue.color = isPozitive ? Color.green : Color.red;

                listOfElements[dropListCounter].rankValue.text = string.Empty + maniakRang.newRank;

                SendMessageRang(dropListCounter, rankDelta, maniakRang.GetMinExp(), maniakRang.GetMaxExp(),
                    maniakRang.GetMax2Exp(), maniakRang.newRank == 100 && rankDelta == 0);
            }

            SetGameTime(isWin, _gameResult.Time);

            // The player's daily gold is shown against a fixed 500.
            labelDailyGold.text = GameCore.Data.Profile.Inst.value.DailyGold + " из " + 500;
        }

        /// <summary>
        /// Picks the rating slot's tooltip text in priority order: maximum rank, then rank up, rank
        /// down, or unchanged. The exp thresholds come from the rank element. The text is stored on
        /// the slot and shown when the slot is tapped.
        /// </summary>
        private void SendMessageRang(int idElement, int rankDelta, int min, int max, int max2, bool maxRank) {
            string txt = string.Empty;
            if (maxRank) {
                txt = string.Format("Вы достигли максимального рейтинга", max);
            }
            else if (rankDelta > 0) {
                txt = string.Format("За каждые {0} очков опыта рейтинг \nувеличивается на +1 (но не более +2)", max);
            }
            else if (rankDelta < 0) {
                txt = string.Format("Очков опыта набрано меньше {0},\nрейтинг уменьшается на -1", min);
            } else {
                txt = string.Format("Наберите больше {0} очков опыта,\nчтобы повысить рейтинг", max);
            }

            listOfElements[idElement].thisDescription = txt;
        }

        /// <summary>
        /// A win gets the win colour and the gold clock; a loss gets the lose colour and the silver
        /// clock. The time is in seconds and shows as minutes plus zero-padded seconds, so 125.7
        /// gives "2:05".
        /// </summary>
        private void SetGameTime(bool isWin, float time) {
            if (isWin) labelTime.color = titleColorWin;
            else labelTime.color = titleColorLose;

            goldClock.SetActiveSafe(isWin);
            silverClock.SetActiveSafe(!isWin);

            TimeSpan gameTime = TimeSpan.FromSeconds(time);
            labelTime.text = string.Format("{0}:{1:D2}", gameTime.Minutes, gameTime.Seconds);
        }

        /// <summary>
        /// Fills the next slot only when the stat paid exp or gold. The index expression reads
        /// counter before the increment, so counter - 1 passes that same slot index as the step
        /// number that staggers its pop-in.
        /// </summary>
        private void AddStat(int iconId, EndGameMessage.Types.Stat stat, string text, ref int counter) {
            if (stat.Exp > 0 || stat.Gold > 0) {
                listOfElements[counter++].Init(iconId, stat.Exp, stat.Gold, text, counter - 1);
            }
        }

        /// <summary>
        /// Stops all reward particles by setting their emission to 0.
        /// </summary>
        private void ResetParticles() {
            UpdateParticles(0);
        }

        private void UpdateParticles(int emmision) {
            foreach (var particle in listOfRewardParticles) particle.emissionRate = emmision;
        }
    }
}
