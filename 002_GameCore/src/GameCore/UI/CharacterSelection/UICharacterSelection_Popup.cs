/*
 * Fills the skill detail popup with the skill icon, stat, title and description, and a background
 * chosen by studied state and role. Unstudied skills are greyed out, and the buy button shows
 * either a price or a required-level notice. The skills tree sets skill and then calls
 * UpdateSkillIcon, UpdateAllText, UpdateBtn and ActiveBG in that order. UpdateBtn reads
 * skill.level. ActiveBG reads labelStat.text, so it has to come after UpdateAllText.
 */
using UnityEngine;

namespace GameCore.UI.CharacterSelection
{
    public class UICharacterSelection_Popup : MonoBehaviour
    {
        public UI2DSprite bgIconOnMan;
        public UI2DSprite bgIconOnSur;
        public UI2DSprite bgIconOff;
        public UI2DSprite enableIcon;
        public UI2DSprite lightbtn;
        public Galvaro.Tools.GalvaroSimpleButton skillUpBtn;
        public UILabel labelPrice;
        public UILabel labelStat;
        public UILabel labelTitle;
        public UILabel labelDiscription;
        public UILabel labelLockDiscription;
        public Sprite greenBtn;
        public Sprite greyBtn;
        public UICharacterSelection_SkillsIcon icon;
        Vector2 startPos;
        public UIButton_CenterText btnText;
        [HideInInspector]
        public GameCore.Data.CharacterSkillData skill;
        [HideInInspector]
        public int pricePay;

        public void ActiveBG(bool isSkillActive, bool isManiac)
        {
            // Exactly one background is shown: the Man variant when studied and not maniac, the
            // Sur variant when studied and maniac, otherwise the Off variant.
            bgIconOnMan.SetActiveSafe(isSkillActive && !isManiac);
            bgIconOnSur.SetActiveSafe(isSkillActive && isManiac);
            bgIconOff.SetActiveSafe(!isSkillActive);

            // The first child of the role's background is shown only when the stat label has text,
            // even if that background itself is hidden.
            if (!isManiac)
            {
                bgIconOnMan.transform.GetChild(0).SetActiveSafe(labelStat.text != string.Empty);
            }
            else
            {
                bgIconOnSur.transform.GetChild(0).SetActiveSafe(labelStat.text != string.Empty);
            }
        }

        public void UpdateSkillIcon(Sprite spr)
        {
            enableIcon.sprite2D = spr;
        }

        public void UpdateAllText(string value, string title, string discription, bool isActive)
        {
            // Stat and icon get the same grey (0.71) when the skill is not studied.
            labelStat.color = isActive ? Color.white : new Color(0.71f, 0.71f, 0.71f);
            enableIcon.color = isActive ? Color.white : new Color(0.71f, 0.71f, 0.71f);
            labelStat.text = value;
            labelTitle.text = title;
            labelDiscription.text = discription;
        }

        public void UpdateBtn(int price, bool enableBtn, bool activeBtn)
        {
            pricePay = price;
            // When activeBtn is true, the buy label with the price is shown. Otherwise the lock
            // label shows the skill's required level.
            if (activeBtn)
            {
                labelPrice.text = "Купить за      " + price;
            }
            else
            {
                labelLockDiscription.text = "Требуется " + skill.level + " ур.";
            }

            labelLockDiscription.SetActiveSafe(!activeBtn);
            labelPrice.SetActiveSafe(activeBtn);
            // The sprite is green when buyable and grey otherwise. The button is hidden entirely
            // when enableBtn is false.
            skillUpBtn.GetComponent<UI2DSprite>().sprite2D = activeBtn ? greenBtn : greyBtn;
            skillUpBtn.SetActiveSafe(enableBtn);
            // Recentres the button text after the visible label has changed.
            btnText.UpdateBtn();
        }
    }
}
