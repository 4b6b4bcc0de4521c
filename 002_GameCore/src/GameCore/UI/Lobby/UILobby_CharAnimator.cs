/*
 * Animates one lobby slot. InitParams fills in a player's character art, avatar, name, character
 * name and level, and the tweens prepared in Awake reveal them in sequence. PlayFormStart, SetNull
 * and SetFinish each call Awake first, because they can run before Unity does, and then play,
 * reset or jump to the end of the whole tween list. While the character sprite fades in, Update
 * fades a loading placeholder out, so the two alphas always sum to one.
 */
using System.Collections.Generic;
using GameCore.Common.AudioSystem;
using GameCore.Data;
using Galvaro.Tools;
using UnityEngine;

namespace GameCore.UI.Lobby
{
    public class UILobby_CharAnimator : MonoBehaviour
    {
        /// <summary>
        /// All tween durations and delays are divided by this, so the sequence plays twice as fast
        /// as the values written below.
        /// </summary>
        private const float speedUpAnimations = 2f;

        public UI2DSprite sprCharacter;
        public UI2DSprite objAvatar;
        public UILabel labelPlayerName;
        public UILabel labelPlayerRank;
        public UILabel labelCharacterName;
        public TweenAlpha taShadow;

        public UI2DSprite sprLoadingChar;

        public PlayerData playerData { get; private set; }
        public CharacterData characterData { get; private set; }
        private List<UITweener> tweensAnimation = new List<UITweener>();

        private bool isAwaked = false;

        private void Awake()
        {
            if (isAwaked)
            {
                return;
            }
            isAwaked = true;
            // The character sprite's color and alpha tweens run for 0.5 s; the alpha tween has no
            // delay.
            PrepareTween(sprCharacter.GetComponent<TweenColor>(), 1, 1);
            PrepareTween(sprCharacter.GetComponent<TweenAlpha>(), 1, 0);

            // After halving, the avatar scale starts at 1.0 s, and the avatar slide and the label
            // fades and slides start at 1.25 s; each lasts 0.25 s.
            PrepareTween(objAvatar.GetComponent<TweenScale>(), 0.5f, 2);
            PrepareTween(objAvatar.GetComponent<TweenPosition>(), 0.5f, 2.5f);

            PrepareTween(labelPlayerName.GetComponent<TweenPosition>(), 0.5f, 2.5f);
            PrepareTween(labelCharacterName.GetComponent<TweenPosition>(), 0.5f, 2.5f);

            PrepareTween(labelPlayerName.GetComponent<TweenAlpha>(), 0.5f, 2.5f);
            PrepareTween(labelCharacterName.GetComponent<TweenAlpha>(), 0.5f, 2.5f);

            PrepareTween(taShadow, 0.5f, 2.5f);
        }

        private void Update()
        {
            // The placeholder mirrors the character: a character alpha of 0.3 gives the
            // placeholder 0.7.
            sprLoadingChar.alpha = 1 - sprCharacter.alpha;
        }

        public void InitParams(PlayerData playerData)
        {
            this.playerData = playerData;
            // The character config is indexed by the player's character id.
            characterData = Profile.Inst.value.Config.Characters[playerData.characterId];
            labelCharacterName.text = characterData.name;
            ResourceCollection.MainResourcesCollection.GetCharacterImageHd(playerData.characterId, sprCharacter);

            if (playerData.userId == Profile.Inst.value.UserId.value)
            {
                playerData.username = playerData.username;
            }
            ResourceCollection.MainResourcesCollection.GetCharacterAvatar(playerData.characterId, objAvatar);

            labelPlayerName.text = playerData.username;
            // The level is shown in the rank label, converted to text.
            labelPlayerRank.text = string.Empty + playerData.level;
        }

        public void PlayFormStart()
        {
            Awake();
            ResetPositionTweeners();
            GalvaroTweensAnimator.PlayFormStart(tweensAnimation);
            // The sound is delayed 1.25 s, which matches the halved slide start.
            AudioManager.Play("open_window", 1.25f);
        }

        public void SetNull()
        {
            Awake();
            GalvaroTweensAnimator.SetNull(tweensAnimation);
        }

        public void SetFinish()
        {
            Awake();
            ResetPositionTweeners();
            GalvaroTweensAnimator.SetFinish(tweensAnimation);
        }

        private void ResetPositionTweeners()
        {
            labelPlayerName.UpdateNGUIText();
            labelCharacterName.UpdateNGUIText();
            // Both labels are measured first so the widths match the current names. With widths
            // 120 and 200, the avatar slides left by (200 + 40) × 0.5 = 120.
            var xOff = (Mathf.Max(labelPlayerName.width, labelCharacterName.width) + 40f)*0.5f;
            objAvatar.GetComponent<TweenPosition>().from = Vector3.zero;
            objAvatar.GetComponent<TweenPosition>().to = Vector3.left * xOff;
        }

        /// <summary>
        /// Stores the halved timings and registers the tween in the list that the shared play,
        /// reset and finish calls drive.
        /// </summary>
        private void PrepareTween(UITweener t, float duration, float delay)
        {
            t.duration = duration / speedUpAnimations;
            t.delay = delay / speedUpAnimations;
            tweensAnimation.Add(t);
        }
    }
}
