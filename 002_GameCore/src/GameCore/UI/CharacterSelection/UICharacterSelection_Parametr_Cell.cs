using GameCore.Data;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.CharacterSelection
{
    public class UICharacterSelection_Parametr_Cell : MonoBehaviour
    {
        public UILabel labelParametrName;

        public UILabel labelCurrentValue;

        public UILabel labelNextValue;

        public UI2DSprite gradient;

        private TweenAlpha curAlpha;

        private TweenAlpha nextAlpha;

        private float delay = 0.35f;

        public void Awake()
        {
            curAlpha = labelCurrentValue.GetComponent<TweenAlpha>();
            nextAlpha = labelNextValue.GetComponent<TweenAlpha>();
        }

        /// <summary>
        /// The labels show the value at the level before the current one, plus the gain to the
        /// current level. For example, 10 at Level-1 and 13 at Level give "10" and "+3". rowIndex
        /// staggers the fade-in of each row.
        /// </summary>
        public void Init(CharacterAttribute attribute, ICharacter character, float rowIndex, bool isActiveGradient = false)
        {
            Reset();
            int previousValue = character.Config.GetAttribute(character.Level.value - 1, (CharacterAttributeEnum)attribute.id);
            labelParametrName.text = attribute.title;
            labelCurrentValue.text = previousValue.ToString();
            int currentValue = character.Config.GetAttribute(character.Level.value, (CharacterAttributeEnum)attribute.id);
            int gain = currentValue - previousValue;
            if (gain > 0)
            {
                labelNextValue.text = ((gain <= 0) ? string.Empty : ("+" + gain));
            }
            else
            {
                labelNextValue.text = string.Empty;
            }

            gradient.SetActiveSafe(isActiveGradient);
            // With delay 0.35 and rowIndex 2: the current value starts at 0.7 + 0.25·2 = 1.2 s and
            // the next value at 0.7 + 0.35·2 = 1.4 s.
            curAlpha.delay = 0.7f + (delay - 0.1f) * rowIndex;
            nextAlpha.delay = 0.7f + delay * rowIndex;
            nextAlpha.enabled = true;
            curAlpha.enabled = true;
        }

        /// <summary>
        /// Hides both values and clears the tweens so Init can replay the fade-in.
        /// </summary>
        public void Reset()
        {
            labelNextValue.alpha = 0f;
            labelCurrentValue.alpha = 0f;
            nextAlpha.GetComponent<TweenAlpha>().SetNull();
            curAlpha.GetComponent<TweenAlpha>().SetNull();
        }
    }
}
