/*
 * Drives the character detail panel on the selection screen: the attribute rows, the description,
 * the photo card and the level-up button. OnEnable wires the buttons and binds to the selected
 * frame; a frame change rebinds to that frame's character, and a character change rebinds to its
 * level and experience. The level binding decides whether the character is at max level, stores
 * the experience needed for the next level, and refreshes the rows. A merged experience and level
 * cell then decides whether the level-up button looks active. Clicking the button compares gold
 * with the price for the current level, then either sends the level-up request or offers the shop.
 */
using System;
using System.Collections.Generic;
using GameCore.Common.AudioSystem;
using GameCore.Data;
using GameCore.Net.Rest;
using GameCore.UI.Common;
using GameCore.UI.Shop;
using ResourceCollection;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.CharacterSelection
{
    public class UICharacterSelection_Parametrs : MonoBehaviour
    {
        [Header("==== Кнопки управления ====", order = 1)]
        public GalvaroSimpleButton levelUpBtn;

        public GalvaroSimpleButton getInfoBtn;

        public GalvaroSimpleButton closeInfo;

        [Header("==== Информационная панель ====", order = 1)]
        public GameObject infoPanel;

        public UILabel labelCoin;

        public UILabel labelDescription;

        public UI2DSprite photoCard;

        public UISlider scroll;

        private ICharacter _character;

        /// <summary>
        /// Static so the attribute row cells can read which role's descriptions to look up; it is
        /// set on every character change.
        /// </summary>
        public static Role currentRole;

        [Header("==== Спрайты кнопок ====", order = 1)]
        public Sprite offBtn;

        public Sprite onBtn;

        private Role lastRole;

        private bool isMaxLevel;

        private bool isActiveButton;

        private static Action ahc = null;

        private ConnectionCollector _connections = new ConnectionCollector();

        private ConnectionCollector _charFrameConnections = new ConnectionCollector();

        private ConnectionCollector _characterConnections = new ConnectionCollector();

        [Header("==== Характеристики ====", order = 1)]
        public List<UICharacterSelection_Parametr_InvetarCell> listLabelItems = new List<UICharacterSelection_Parametr_InvetarCell>();

        public void OnEnable()
        {
            // EventDelegate.Add keeps one handler per method; the selection's binding of the last
            // enable is let go before it is bound again.
            _connections.Dispose();
            EventDelegate.Add(getInfoBtn.onClick, delegate
            {
                AudioManager.Play("departure_notification");
                TooltipManager.instance.SetSpeachText(getInfoBtn.gameObject, "Информация о персонаже появится позже", 2f, TooltipManager.BubbleDir.Up_HorizontalAuto, Vector3.up * 45f);
            });
            EventDelegate.Add(closeInfo.onClick, delegate
            {
                infoPanel.SetActiveSafe(false);
                AudioManager.Play("menu_click");
            });
            EventDelegate.Add(levelUpBtn.onClick, delegate
            {
                if (isActiveButton)
                {
                    // LevelExperience is keyed by the current level, and its entry holds both the
                    // experience threshold and the gold price to level up from that level.
                    int price = Profile.Inst.value.Config.LevelExperience[_character.Level.value].price;
                    int gold = Profile.Inst.value.Gold.value;
                    if (gold >= price)
                    {
                        AudioManager.Play("reward_click");
                        RestClient.Inst.CallLevelUp(_character.Id);
                    }
                    else
                    {
                        AudioManager.Play("login_error");
                        UIDialogs_Standart.inst.InitDialog("Недостаточно золота", "Вы можете приобрести золото в магазине", "Приобрести", delegate
                        {
                            UIShop.instance.Init();
                            UIShop.instance.OpenGoldFolderForce();
                        }, "Закрыть", null);
                    }
                }
                else
                {
                    AudioManager.Play("departure_notification");
                    TooltipManager.instance.SetSpeachText(levelUpBtn.gameObject, "Недостаточно опыта", 2f, TooltipManager.BubbleDir.Up_HorizontalAuto, Vector3.up * 45f);
                }
            });
            UICharacterSelection.characterSelected.Bind(OnCharacterFrameChanged).AddTo(_connections);
        }

        private void OnCharacterFrameChanged(UICharacterSelection_CharacterFrame frame)
        {
            // Only the current frame's character stays bound; the earlier frame's binding is
            // released first.
            _charFrameConnections.Dispose();
            frame.Character.Bind(OnCharacterChanged).AddTo(_charFrameConnections);
        }

        private void OnCharacterChanged(ICharacter character)
        {
            // The earlier character's level and experience bindings are released before the new
            // character is bound.
            _characterConnections.Dispose();
            scroll.value = 0.012f;
            _character = character;
            currentRole = character.Role;
            ResourceCollection.MainResourcesCollection.GetCharacterPhotoCard(character.Id, photoCard);
            ResourceCollection.CharcaterDescription.DescriptionChar charInfo = ResourceCollection.CharcaterDescription.Instance.GetCharInfoToId(character.Id);
            // A character with no description entry shows a question-mark placeholder.
            labelDescription.text = ((charInfo == null) ? "????" : charInfo.description);
            // This local is captured by both delegates below, so the merged experience check
            // compares against the threshold that the level binding last stored.
            int nextLevelExp = 0;
            _character.Level.Bind(delegate (int level)
            {
                // A level that has no LevelExperience entry counts as max level. The threshold
                // then becomes int.MaxValue, which keeps the check false for any lower experience.
                isMaxLevel = !Profile.Inst.value.Config.LevelExperience.ContainsKey(level);
                nextLevelExp = (isMaxLevel ? int.MaxValue : Profile.Inst.value.Config.LevelExperience[level].experience);
                UpdateParams();
            }).AddTo(_characterConnections);
            CellReactiveApi.Merge(_character.Exp, _character.Level, (int exp, int level) => exp >= nextLevelExp).Bind(UpdateLevelUp).AddTo(_characterConnections);
        }

        private void UpdateParams()
        {
            // Rows are filled in the order of the config's attributes, keeping only those for the
            // character's role, so listLabelItems needs at least as many cells as that role has
            // attributes.
            int row = 0;
            foreach (KeyValuePair<int, CharacterAttribute> item in Config.Inst.CharacterAttributes)
            {
                CharacterAttribute attributeInfo = item.Value;
                if (attributeInfo.role == _character.Role)
                {
                    int attribute = _character.Config.GetAttribute(_character.Level.value, (CharacterAttributeEnum)attributeInfo.id);
                    listLabelItems[row].labelParametrName.text = attributeInfo.title;
                    listLabelItems[row].labelCurrentValue.text = attribute.ToString();
                    int nextValue = _character.Config.GetAttribute(_character.Level.value + 1, (CharacterAttributeEnum)attributeInfo.id);
                    // The gain is the value at the next level minus the current value; for example
                    // 10 now and 13 next gives "+3". A gain of zero or less leaves the label
                    // empty.
                    int gain = nextValue - attribute;
                    listLabelItems[row].labelNextValue.text = ((gain <= 0) ? string.Empty : ("+" + gain));
                    row++;
                }
            }

            // At max level the price label is left as it was and the button is hidden.
            if (!isMaxLevel)
            {
                labelCoin.text = Profile.Inst.value.Config.LevelExperience[_character.Level.value].price.ToString();
            }

            levelUpBtn.SetActiveSafe(!isMaxLevel);
        }

        private void UpdateLevelUp(bool enoughExp)
        {
            foreach (UICharacterSelection_Parametr_InvetarCell listLabelItem in listLabelItems)
            {
                // Each row's third child label is shown only while experience is enough to level
                // up.
                listLabelItem.transform.GetChild(2).GetComponent<UILabel>().enabled = enoughExp;
            }

            isActiveButton = enoughExp;
            levelUpBtn.GetComponent<UI2DSprite>().sprite2D = ((!enoughExp) ? offBtn : onBtn);
        }

        private void OnDestroy()
        {
            _connections.Dispose();
            _charFrameConnections.Dispose();
            _characterConnections.Dispose();
        }
    }
}
