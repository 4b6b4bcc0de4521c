/*
 * One node of the skill tree. It holds the background, the skill icon, a value label, a plus
 * marker, and flags that the tree and popup read. SetState recolours the node and sets studied,
 * isAvailable and activePlus, except that Unlock leaves activePlus and the plus icon for the
 * caller to set. InitEffect starts the highlight tweens, then stops the scale and background
 * tweens after twice the scale tween's duration.
 */
using ResourceCollection;
using UnityEngine;

namespace GameCore.UI.CharacterSelection
{
    public class UICharacterSelection_SkillsIcon : MonoBehaviour
    {
        public UI2DSprite enableIconSkill;
        public UILabel label;
        public GameCore.Data.CharacterSkillData skill;
        public UI2DSprite disableIconSkill;
        public UI2DSprite plusIcon;
        public UI2DSprite bg;
        /// <summary>
        /// studied hides the popup's buy button. activePlus makes the button buyable.
        /// </summary>
        public bool studied = false;
        public bool isAvailable = false;
        public bool activePlus = false;

        private TweenScale ts;
        private TweenColor tc;

        public enum IconState
        {
            Lock,
            Unlock,
            Active
        }

        private IconState state;
        /// <summary>
        /// The Lock and Active cases hide the plus icon and clear activePlus. The Unlock case only
        /// greys the node and clears studied.
        /// </summary>
        public IconState SetState
        {
            set
            {
                switch (value)
                {
                    case IconState.Lock:
                        ActivePlusIcon(false);
                        enableIconSkill.color = new Color(0.7f, 0.7f, 0.7f);
                        label.color = new Color(0.7f, 0.7f, 0.7f);
                        studied = false;
                        isAvailable = true;
                        activePlus = false;
                        break;
                    case IconState.Unlock:
                        enableIconSkill.color = new Color(0.7f, 0.7f, 0.7f);
                        label.color = new Color(0.7f, 0.7f, 0.7f);
                        studied = false;
                        isAvailable = true;
                        break;
                    case IconState.Active:
                        enableIconSkill.color = Color.white;
                        label.color = Color.white;
                        ActivePlusIcon(false);
                        studied = true;
                        isAvailable = false;
                        activePlus = false;
                        break;
                }
            }
        }


        public void Awake()
        {
            // Needs a TweenScale on this object; InitEffect reads its duration.
            ts = gameObject.GetComponent<TweenScale>();
            tc = label.gameObject.GetComponent<TweenColor>();
        }

        public void InitEffect()
        {
            ts.enabled = true;
            // The label and icon colour tweens are left enabled after CancelSizeEffect. Only the
            // scale and background tweens are stopped there.
            label.gameObject.GetComponent<TweenColor>().enabled = true;
            enableIconSkill.gameObject.GetComponent<TweenColor>().enabled = true;
            bg.gameObject.GetComponent<TweenColor>().enabled = true;
            // With a scale tween duration of 0.3 seconds, the scale and background tweens stop
            // after 0.6 seconds.
            Invoke("CancelSizeEffect", ts.duration * 2);
        }

        public void CancelSizeEffect()
        {
            ts.enabled = false;
            bg.gameObject.GetComponent<TweenColor>().enabled = false;
        }

        public void ActiveBG(Sprite sprt, Vector2 offSet)
        {
            // The 2D offset becomes the background's local position with z at 0.
            bg.transform.localPosition = offSet;
            bg.sprite2D = sprt;
        }

        public void UpdateSkillIcon()
        {
            // Loads the icon for the skill's type and subtype into enableIconSkill.
            MainResourcesCollection.GetCharacterSkillIcon((int)skill.type, skill.subType, enableIconSkill);
        }

        public void UpdateLabel(GameCore.Data.SkillType type, float value)
        {
            // AttributeBonus 5 shows "+5". A modifier of 0.15 shows "+15%". Item and PropertyBonus
            // show the plain value. Any other type shows empty text.
            var s = string.Empty;
            switch (type)
            {
                case GameCore.Data.SkillType.AttributeBonus:
                    s = "+" + value;
                    break;
                case GameCore.Data.SkillType.AttributeModifier:
                case GameCore.Data.SkillType.PropertyModifier:
                    s = "+" + (value*100f) + "%";
                    break;
                case GameCore.Data.SkillType.Item:
                case GameCore.Data.SkillType.PropertyBonus:
                    s = value.ToString();
                    break;
            }
            label.text = s;
        }


        public void ActivePlusIcon(bool isActive)
        {
            plusIcon.SetActiveSafe(isActive);
        }
    }
}
