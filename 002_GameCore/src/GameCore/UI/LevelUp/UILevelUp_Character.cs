/*
 * Shows one level-up entry as a character portrait with its level number. It plays three staggered
 * tweens through UILevelUp.InitTween before activating the object; Hide just deactivates it.
 */
using GameCore.Common.AudioSystem;
using static GameCore.Common.StateMachine;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.LevelUp
{
    public class UILevelUp_Character : MonoBehaviour
    {
        public TweenScale circleTS;
        public UI2DSprite sprCharacter;
        public UILabel labelLevelNum;


        public void Init(UILevelUp.CharacterLevelUpData data)
        {
            ResourceCollection.MainResourcesCollection.GetCharacterImageHd(data.character, sprCharacter);

            labelLevelNum.text = data.level.ToString();

            // The body scale starts at stage 1 (0.4 s), the level badge at stage 2 (0.8 s), and
            // the circle at 0.4 + 0.15 = 0.55 s.
            UILevelUp.InitTween(gameObject.GetComponent<TweenScale>(), 1);
            UILevelUp.InitTween(labelLevelNum.transform.parent.GetComponent<TweenScale>(), 2);
            UILevelUp.InitTween(circleTS, 1, 0.15f);

            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }
    }
}
