/*
 * Drives the ten-icon skill tree for the selected character. It subscribes through three
 * collectors in the same way as the rating panel, and every change to level or skill level
 * rebuilds the whole tree, which also closes the popup. Clicking an icon fills the popup through
 * UpdatePupap. The popup's buy button checks the cached level, skill count and gold, then either
 * sends the upgrade request or explains the refusal. A skill-level update plays the matching
 * icon's highlight effect.
 */
using System.Collections.Generic;
using GameCore.Common.AudioSystem;
using GameCore.Data;
using GameCore.Net.Rest;
using GameCore.UI.Common;
using GameCore.UI.Shop;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.CharacterSelection
{
    public class UICharacterSelection_Skills : MonoBehaviour
    {
        public List<UICharacterSelection_SkillsIcon> listSkillIcons = new List<UICharacterSelection_SkillsIcon>();
        public UICharacterSelection_Popup popup;
        public Transform pathTree;
        public GalvaroSimpleButton closePopupBtn;
        
        [Header("===== Спарайты скилов =====", order = 1)]
        public Sprite disableSprite;
        public Sprite enableSpriteManiac;
        public Sprite enableSpriteSurvaur;
        /// <summary>
        /// The character level, studied-skill count and id are cached from the bindings so the buy
        /// handler can check them without going back to the character.
        /// </summary>
        private int currentLevelChar;
        private int currentSkillLevelChar;
        private int charId;

        /// <summary>
        /// Chooses the maniac or the other active sprite, the background offset, and the path child
        /// to light.
        /// </summary>
        private bool isManiac = false;

        private readonly ConnectionCollector _connections = new ConnectionCollector();
        private readonly ConnectionCollector _charFrameConnections = new ConnectionCollector();
        private readonly ConnectionCollector _characterConnections = new ConnectionCollector();

        private void Start()
        {
            foreach (var icon in listSkillIcons)
            {
                var refButtonSmallDes = icon.transform.GetComponent<GalvaroSimpleButton>();

                // Each closure captures its own icon. The popup's skill is set before UpdatePupap
                // because UpdateBtn reads skill.level.
                EventDelegate.Add(refButtonSmallDes.onClick, () =>
                {
                    popup.skill = icon.skill;
                    popup.transform.SetActiveSafe(true);
                    UpdatePupap(icon);
                    AudioManager.Play("menu_click");
                });
            }

            EventDelegate.Add(popup.skillUpBtn.onClick, () =>
            {
                // A purchase needs three things: the character level has reached the skill's
                // required level, the skill is the next in order (required level divided by 3, as
                // an integer, equals the studied count plus 1), and gold covers the price. For
                // example, a skill requiring level 9 gives 9/3 = 3, so it needs character level 9
                // or more and 2 skills studied.
                if (popup.skill.level <= currentLevelChar &&
                    popup.skill.level/3 == currentSkillLevelChar + 1 &&
                    Profile.Inst.value.Gold.value >= popup.pricePay)
                {
                    AudioManager.Play("reward_click");
                    // Only the request is sent here. Gold and skill level are not changed locally.
                    RestClient.Inst.CallUpgradeSkill(charId);
                }
                else if (popup.skill.level > currentLevelChar)
                {
                    AudioManager.Play("login_error");
                    TooltipManager.instance.SetSpeachText(popup.skillUpBtn.gameObject, "Умение доступно с " + popup.skill.level + " уровня персонажа", 2, TooltipManager.BubbleDir.Up_HorizontalAuto, Vector3.up * 45f);
                }
                else if (popup.skill.level / 3 - 1 > currentSkillLevelChar)
                {
                    AudioManager.Play("login_error");
                    TooltipManager.instance.SetSpeachText(popup.skillUpBtn.gameObject, "Разблокируйте все предыдущие умения", 2, TooltipManager.BubbleDir.Up_HorizontalAuto, Vector3.up * 45f);
                }
                else
                {
                    AudioManager.Play("login_error");

                    UIDialogs_Standart.inst.InitDialog("Недостаточно золота", "Вы можете приобрести золото в магазине", "Приобрести", () =>
                    {
                        UIShop.instance.Init();
                        UIShop.instance.OpenGoldFolderForce();
                    }, "Закрыть", null);
                }
            });

            EventDelegate.Add(closePopupBtn.onClick, () =>
            {
                popup.transform.SetActiveSafe(false);
                AudioManager.Play("menu_click");
            });

            UICharacterSelection.characterSelected.Bind(OnCharacterFrameChanged).AddTo(_connections);
        }

        private void OnCharacterFrameChanged(UICharacterSelection_CharacterFrame frame)
        {
            _charFrameConnections.Dispose();
            frame.Character.Bind(OnCharacterChanged).AddTo(_charFrameConnections);
        }

        private void OnCharacterChanged(ICharacter character)
        {
            // The role is read once for each character change and is used by every rebuild that
            // follows.
            isManiac = character.Role == Role.Maniac;
            _characterConnections.Dispose();
            charId = character.Id;
            character.Level.Bind(lvl =>
            {
                currentLevelChar = lvl;
                UpdateTree(character);
            }).AddTo(_characterConnections);
            
            // A new skill-level value n plays the effect on icon n-1, so reaching 3 animates the
            // third icon.
            character.SkillLevel.ListenUpdates(skill =>
            {
                listSkillIcons[skill - 1].InitEffect();
            }).AddTo(_characterConnections);

            character.SkillLevel.Bind(skill =>
            {
                currentSkillLevelChar = skill;
                UpdateTree(character);
            }).AddTo(_characterConnections);
        }

        /// <summary>
        /// Expects at least ten icons and config skills numbered 1 to 10. Icon i is Active when the
        /// studied count is at least i+1, Unlock when the character level is at least (i+1)*3, and
        /// Lock otherwise. For example, with 2 skills studied and level 10, icons 0 and 1 are
        /// Active, icon 2 is Unlock, and icons 3 to 9 are Lock.
        /// </summary>
        void UpdateTree(ICharacter character)
        {
            // Only the first Unlock icon gets the plus marker, which marks it as the one that can
            // be bought next.
            bool first = true;
            for (int i = 0; i < 10; i++)
            {
                listSkillIcons[i].UpdateLabel(character.Config.GetSkill(i + 1).type, character.Config.GetSkill(i + 1).value);
                listSkillIcons[i].skill = character.Config.GetSkill(i + 1);
                listSkillIcons[i].UpdateSkillIcon();

                if (character.SkillLevel.value >= (i + 1))
                {
                    // Path i-1 links icon i-1 to icon i and is lit only when icon i is studied.
                    if (i != 0)
                        UpdatePath(i - 1, true);

                    // The non-maniac active sprite is placed at offset (40,14). The maniac sprite
                    // stays at the origin.
                    listSkillIcons[i].ActiveBG(isManiac ? enableSpriteManiac : enableSpriteSurvaur, isManiac ? new Vector2(0, 0) : new Vector2(40,14));
                    listSkillIcons[i].SetState = UICharacterSelection_SkillsIcon.IconState.Active;
                }
                else if (character.Level.value >= (i + 1) * 3)
                {
                    if (i != 0)
                        UpdatePath(i - 1, false);
                    listSkillIcons[i].ActiveBG(disableSprite, Vector2.zero);
                    listSkillIcons[i].SetState = UICharacterSelection_SkillsIcon.IconState.Unlock;
                    listSkillIcons[i].ActivePlusIcon(first);
                    listSkillIcons[i].activePlus = first;
                    first = false;
                }
                else
                {
                    if (i != 0)
                        UpdatePath(i - 1, false);
                    listSkillIcons[i].ActiveBG(disableSprite, Vector2.zero);
                    listSkillIcons[i].SetState = UICharacterSelection_SkillsIcon.IconState.Lock;
                }
            }
            // Closing the popup after a rebuild stops it from showing stale state.
            popup.SetActiveSafe(false);
        }

        /// <summary>
        /// Under each path, child 0 is the unlit arrow, child 1 the lit non-maniac arrow, and child
        /// 2 the lit maniac arrow.
        /// </summary>
        void UpdatePath(int arowId, bool isActive)
        {
            pathTree.GetChild(arowId).GetChild(2).SetActiveSafe(isActive && isManiac);
            pathTree.GetChild(arowId).GetChild(1).SetActiveSafe(isActive && !isManiac);
            pathTree.GetChild(arowId).GetChild(0).SetActiveSafe(!isActive);
        }

        void UpdatePupap(UICharacterSelection_SkillsIcon icon)
        {
            popup.icon = icon;

            popup.UpdateSkillIcon(icon.enableIconSkill.sprite2D);
            popup.UpdateAllText(icon.label.text, icon.skill.title, icon.skill.description, icon.studied);
            // The buy button is shown only for unstudied skills, and it is styled as buyable only
            // when the icon carries the plus marker.
            popup.UpdateBtn(icon.skill.price, !icon.studied, icon.activePlus);
            popup.ActiveBG(icon.studied, isManiac);
        }

        private void OnDestroy()
        {
            _connections.Dispose();
            _charFrameConnections.Dispose();
            _characterConnections.Dispose();
        }
    }
}
