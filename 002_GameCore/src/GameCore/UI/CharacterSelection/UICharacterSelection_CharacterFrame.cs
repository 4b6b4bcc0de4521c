/*
 * Drives one character slot on the character-selection screen: Init stores the slot index, runs
 * Awake to wire the button and bindings, then fills the Character cell. Each character change
 * drops the old character's bindings and rebinds its Unlocked flag. That flag switches the frame
 * between showing the name, avatar and live level, and showing the closed frame with a default
 * avatar. Pressing an open frame writes it into the shared UICharacterSelection.characterSelected
 * cell, which every frame watches so that only the selected one is drawn at full brightness.
 * _connections lasts as long as the frame, while _concreteCharConnecitons is cleared for each
 * character.
 */
using GameCore.Common.AudioSystem;
using GameCore.Data;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.CharacterSelection
{
    public class UICharacterSelection_CharacterFrame : MonoBehaviour
    {
        public GameObject closedFrame;
        public GameObject mainFrame;

        public GameObject mainFrameOverlay;

        public UILabel labelLevel;
        public UILabel labelName;

        public UI2DSprite sprAvatar;

        public GameObject objNameBackgroud;

        private bool _wasAwaken;

        private readonly ConnectionCollector _connections = new ConnectionCollector();
        private ConnectionCollector _concreteCharConnecitons = new ConnectionCollector();

        public readonly Cell<ICharacter> Character = new Cell<ICharacter>();

        /// <summary>
        /// -1 means Init has not run yet. An Awake that Unity calls before Init returns early, so
        /// the button and bindings are wired only once a slot index is known.
        /// </summary>
        private int _num = -1;

        public int charId
        {
            // Returns -1 for an empty slot; the avatar lookup uses this id.
            get { return Character.value != null ? Character.value.Id : -1; }
        }

        public void Init(int num, ICharacter character)
        {
            _num = num;
            // Awake must run before the value is assigned so that the Character binding is in
            // place to react to it. The _wasAwaken flag keeps a repeated Init from adding a second
            // set of handlers.
            Awake();
            Character.value = character;
        }

        private void OnCharacterChanged(ICharacter character)
        {
            // Drops the previous character's Unlocked and Level bindings so they can no longer
            // write into this frame's labels.
            _concreteCharConnecitons.Dispose();
            name = "CharFrame_" + (character != null ? character.Config.name : "empty");

            if (character == null)
            {
                // An empty slot is drawn exactly like a locked character.
                OnCharacterUnlocked(false);
                return;
            }


            character.Unlocked.Bind(OnCharacterUnlocked).AddTo(_concreteCharConnecitons);
        }

        private void OnCharacterUnlocked(bool unlocked)
        {
            if (unlocked)
            {
                // Only reached when unlocked, and then only after OnCharacterChanged has bound a
                // non-null character, so Character.value is set here.
                labelName.text = Character.value.Config.name;
                ResourceCollection.MainResourcesCollection.GetCharacterAvatar(charId, sprAvatar);

                Character.value.Level.Bind(val => { labelLevel.text = val.ToString(); }).AddTo(_concreteCharConnecitons);
            }
            else
            {
                labelLevel.text = string.Empty;
                labelName.text = string.Empty;
                // The placeholder avatar depends on the slot index and on whether the current role
                // is Maniac.
                sprAvatar.sprite2D = ResourceCollection.MainResourcesCollection
                    .GetDefaultAvatar(_num, UICharacterSelection.CurrentRole.value == Role.Maniac);
            }
            
            closedFrame.SetActiveSafe(!unlocked);
            objNameBackgroud.SetActiveSafe(unlocked);
        }

        public void Awake()
        {
            if (_num < 0)
                return;
            if (_wasAwaken)
                return;
            _wasAwaken = true;

            // Clearing first leaves OnPressAction as the only click handler on the button.
            GetComponent<GalvaroSimpleButton>().onClick.Clear();
            EventDelegate.Add(GetComponent<GalvaroSimpleButton>().onClick, OnPressAction);

            Character.Bind(OnCharacterChanged).AddTo(_connections);
            // Each frame compares the selected frame with itself, so selecting one frame dims all
            // the others.
            UICharacterSelection.characterSelected.Bind(selected => { SetActivatedState(selected == this); }).AddTo(_connections);

            if (_num > 5)
            {
                // Only the closed-frame tint changes, and only for slot indices 6 and above.
                closedFrame.GetComponent<UIWidget>().color = Color.gray;
            }
        }

        private void OnPressAction()
        {
            // The visible closed frame doubles as the locked flag. A locked frame plays a sound
            // and shows a speech bubble instead of becoming selected.
            if (closedFrame.gameObject.activeSelf)
            {
                AudioManager.Play("departure_notification");
                TooltipManager.instance.SetSpeachText(gameObject, "Персонаж вам пока недоступен", 2, TooltipManager.BubbleDir.Up_HorizontalAuto, Vector3.up * 70, false);
            }
            else
            {
                AudioManager.Play("menu_click");
                UICharacterSelection.characterSelected.value = this;
              
            }
        }

        private void SetActivatedState(bool isActive)
        {
            // Inactive tint: white*0.9 + black*0.1 gives (0.9, 0.9, 0.9, 1.0), a slight darkening
            // that keeps alpha at 1.
            sprAvatar.color = !isActive ? Color.white * 0.9f + Color.black * 0.1f : Color.white;
            labelName.color = labelLevel.color = !isActive ? Color.gray : Color.white;
            // The overlay uses white*0.4 + black*0.6, which gives (0.4, 0.4, 0.4, 1.0), when the
            // frame is not selected.
            mainFrameOverlay.GetComponent<UIWidget>().color = !isActive ? Color.white * 0.4f + Color.black * 0.6f : Color.white;
            
        }

        private void OnDestroy()
        {
            // Both the frame and the per-character bindings are released here.
            _concreteCharConnecitons.Dispose();
            _connections.Dispose();
        }
    }
}
