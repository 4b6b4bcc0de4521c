/*
 * Shows the level, experience toward the next level, and rank of the selected character, and shows
 * tooltips from two info buttons. Subscriptions are chained in three layers: the selected frame,
 * then that frame's character, then the character's Level, Exp and Rank. Each layer's collector is
 * disposed before it is rebound, so only the current character's bindings stay alive. OnDestroy
 * disposes all three.
 */
using GameCore.Common.AudioSystem;
using GameCore.Data;
using UnityEngine;

namespace GameCore.UI.CharacterSelection
{
    public class UICharacterSelection_Rating : MonoBehaviour
    {
        public UIButton levelBtn;
        public UIButton rankBtn;
        public UILabel level;
        public UILabel exp;
        public UILabel rank;

        /// <summary>
        /// Holds the subscription to the character selection for the component's lifetime.
        /// </summary>
        private readonly ConnectionCollector _connections = new ConnectionCollector();
        private readonly ConnectionCollector _charFrameConnections = new ConnectionCollector();
        private readonly ConnectionCollector _characterConnections = new ConnectionCollector();

        private void Awake()
        {
            EventDelegate.Add(levelBtn.onClick, () =>
            {
                TooltipManager.instance.SetSpeachText(levelBtn.gameObject, "Уровень и опыт персонажа", 2, TooltipManager.BubbleDir.Up_HorizontalAuto, (Vector3.up * 60f) + (Vector3.right * 120f));
                AudioManager.Play("menu_click");
            });
            EventDelegate.Add(rankBtn.onClick, () =>
            {
                TooltipManager.instance.SetSpeachText(rankBtn.gameObject, "Рейтинг показывает ваш уровень мастерства при игре за этого персонажа", 2, TooltipManager.BubbleDir.Up_HorizontalAuto, (Vector3.up * 80f) + (Vector3.right * 110f));
                AudioManager.Play("menu_click");
            });

            UICharacterSelection.characterSelected.Bind(OnCharacterFrameChanged).AddTo(_connections);
        }

        private void OnCharacterFrameChanged(UICharacterSelection_CharacterFrame frame)
        {
            // Drops the previous frame's subscription before the new one is bound.
            _charFrameConnections.Dispose();
            // With no frame, the old bindings are cleared and the labels keep their last text.
            if (!frame)
                return;
            
            frame.Character.Bind(OnCharacterChanged).AddTo(_charFrameConnections);
        }

        private void OnCharacterChanged(ICharacter character)
        {
            _characterConnections.Dispose();
            
            // Captured by both the Level and Exp lambdas, so the Exp label uses the threshold last
            // stored by the Level callback.
            int nextLevelExp = 0;
            character.Level.Bind(lvl =>
            {
                level.text = "" + lvl;
                // The threshold comes from the config's level-experience table. A missing key
                // gives 0, which blanks the experience text. For example, 150 experience with a
                // threshold of 400 shows 150 followed by 400.
                nextLevelExp = (Profile.Inst.value.Config.LevelExperience.ContainsKey(character.Level.value)) ? Profile.Inst.value.Config.LevelExperience[lvl].experience : 0;
                exp.text = nextLevelExp <= 0 ? string.Empty : character.Exp.ToString() + "" + " из " + nextLevelExp;
            }).AddTo(_characterConnections);
            character.Exp.Bind(e => exp.text = nextLevelExp <= 0 ? string.Empty : e.ToString() + "" + " из " + nextLevelExp).AddTo(_characterConnections);
            character.Rank.Bind(r => rank.text = "" + r).AddTo(_characterConnections);
        }

        private void OnDestroy()
        {
            _connections.Dispose();
            _charFrameConnections.Dispose();
            _characterConnections.Dispose();
        }
    }
}
