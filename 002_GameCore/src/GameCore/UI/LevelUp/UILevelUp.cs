/*
 * Shows a level-up popup for one queued character at a time. Callers push entries with AddData
 * into the static listOfLevelUpData queue. Init takes the oldest entry, builds the attribute cells
 * for that character, fills in the name, level and photo, starts the staged tweens and activates
 * the popup through StateMachine. Pressing close hides the popup and calls Init again, so queued
 * entries appear one after another until the queue is empty. The static locked flag holds the
 * queue back without discarding it.
 */
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.AudioSystem;
using GameCore.Common;
using GameCore.Data;
using GameCore.Tools;
using GameCore.UI.CharacterSelection;
using GameCore.UI.Common;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.LevelUp
{
    public class UILevelUp : MonoBehaviour, IUIPopUpWindow
    {
        public static UILevelUp instance
        {
            get { return StateMachine.PanelPool.GetPopup<UILevelUp>(); }
        }

        /// <summary>
        /// One queued level-up: a character id and the level it reached.
        /// </summary>
        public class CharacterLevelUpData
        {
            public int character;
            public int level;

            public CharacterLevelUpData(int ch, int lvl)
            {
                character = ch;
                level = lvl;
            }
        }

        /// <summary>
        /// Shared by all instances; entries stay here until Init consumes them from the front.
        /// </summary>
        public static List<CharacterLevelUpData> listOfLevelUpData = new List<CharacterLevelUpData>();

        public static void AddData(int charId, int lvl)
        {
            listOfLevelUpData.Add(new CharacterLevelUpData(charId, lvl));
        }

        public static bool locked = false;

        public const float tweensDuration = 0.45f;
        public const float tweensDelay = 0.4f;

        public const float firstPositionX = 328f;
        public const float firstPositionY = 123.8f;
        public const float step = 67f;

        public GameObject pref;

        public GameObject cellContainer;

        private List<UICharacterSelection_Parametr_Cell> listCells = new List<UICharacterSelection_Parametr_Cell>();

        private ICharacter character;


        public UI2DSprite photoCard;
        public UILabel labelLevel;

        public UILabel labelName;

        public TweenAlpha backgroundTA;

        public TweenScale popupTS;

        public TweenScale buttonTS;

        public TweenScale labelLevelTS;

        public TweenColor labelLevelTC;

        public TweenRotation shineTR;

        public GalvaroSimpleButton btnClose;

        private int charIdRemember = 0;
        private int expAddAfterLevelUp = 0;

        private void Awake()
        {
            // Hide runs before Init, so when the queue is now empty Init returns early and the
            // popup stays closed; otherwise the next entry is shown.
            btnClose.onClick.Add(new EventDelegate(delegate
            {
                AudioManager.Play("menu_click");
                Hide();
                Init();
            }));
        }

        public void Init()
        {
            // There is nothing to show, or display is held back by locked; in both cases the queue
            // is left untouched.
            if (locked || listOfLevelUpData.Count <= 0)
            {
                return;
            }
            
            AudioManager.Play("new_level", 0.2f);
            // Stages stagger the starts: stage 0 at 0 s, stage 1 at 0.4 s, stage 2 at 0.8 s. The
            // level label gets an extra 0.9 s, so it starts at 1.3 s.
            InitTween(backgroundTA, 0);
            InitTween(popupTS, 1);
            InitTween(buttonTS, 2);
            InitTween(shineTR, 0);
            InitTween(labelLevelTS, 1, 0.9f);
            InitTween(labelLevelTC, 1, 0.9f);
            // Overrides the 0.45 s duration that InitTween set, so the shine turns slowly the
            // whole time the popup is open.
            shineTR.duration = 360;
            // Stops the level label's scale and color tweens at their start plus twice their
            // duration: 1.3 + 0.45 × 2 = 2.2 s.
            Invoke("CancleEffect", labelLevelTS.delay + (labelLevelTS.duration * 2));

            // Cells are built first so that character is already set when SetOtherValue reads it.
            InitParametrsCells(listOfLevelUpData[0].character);
            SetOtherValue(listOfLevelUpData[0]);

            // The entry is removed only after the view is built from it.
            listOfLevelUpData.RemoveAt(0);

            StateMachine.Instance.ActivatePopup(typeof(UILevelUp));
        }

        /// <summary>
        /// Resets the tweener, gives it the shared 0.45 s duration and a delay of 0.4 s per stage
        /// plus additionalDelay, then plays it from the start. UILevelUp_Character also calls this.
        /// </summary>
        public static void InitTween(UITweener tw, int stage, float additionalDelay = 0)
        {
            GalvaroTweensAnimator.SetNull(tw);
            tw.duration = tweensDuration;
            tw.delay = tweensDelay * stage + additionalDelay;
            GalvaroTweensAnimator.PlayFormStart(tw);

            // Compares against the pooled popup instance, so the delayed window-open sound plays
            // only for this popup's button scale tween.
            if (tw == instance.buttonTS)
            {
                AudioManager.Play("open_window", tw.delay);
            }
        }

        /// <summary>
        /// Builds one cell for each attribute whose role matches the character's role. It reuses
        /// cells made earlier and clones pref only when more are needed.
        /// </summary>
        public void InitParametrsCells(int charId)
        {
            int couner = 0;
            character = Profile.Inst.value.Characters.Get(charId);
            foreach (var pair in Config.Inst.CharacterAttributes.Where(item => item.Value.role == character.Role).ToArray())
            {
                // When there are too few cells, a new one is cloned under cellContainer. Rows go
                // downward from (328, 123.8) in steps of 67, so row 2 sits at y = 123.8 − 134 =
                // −10.2.
                if (listCells.Count - 1 < couner)
                {
                    GameObject newObj = cellContainer.AddChild(pref);
                    newObj.transform.localPosition = new Vector3(firstPositionX, firstPositionY - (step * couner));
                    listCells.Add(newObj.GetComponent<UICharacterSelection_Parametr_Cell>());
                }
                // Each cell gets its row index and whether the row is even, so rows 0 and 2 pass
                // true.
                listCells[couner].GetComponent<UICharacterSelection_Parametr_Cell>().Init(pair.Value, character, couner, (couner % 2 == 0));
                couner++;
            }

            // The template object is deactivated after cloning.
            pref.SetActiveSafe(false);
        }

        /// <summary>
        /// Init invokes this by its name string, so renaming it breaks that call.
        /// </summary>
        public void CancleEffect()
        {
            labelLevelTS.enabled = false;
            labelLevelTC.enabled = false;
        }

        public void SetOtherValue(CharacterLevelUpData data)
        {
            // Fallback for when InitParametrsCells has not set character.
            if (character == null)
            {
                character = Profile.Inst.value.Characters.Get(data.character);
            }
            labelName.text = character.Config.name;
            labelLevel.text = data.level.ToString();
            // Loads the photo card into photoCard by character id.
            ResourceCollection.MainResourcesCollection.GetCharacterPhotoCard(character.Id, photoCard);
        }

        /// <summary>
        /// Only deactivates the object; the queue is not touched.
        /// </summary>
        public void Hide()
        {
            gameObject.SetActiveSafe(false);
        }
    }
}
