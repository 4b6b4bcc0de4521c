/*
 * Gives the same bonus to each of the six survivor attributes listed in the switch. The bonus
 * equals the synchronized bonusValue while the effect is active and 0 otherwise. Any other
 * attribute gets null, so callers can leave this effect out for it.
 */
using UniRx;
using GameCore.Data;
using GameCore.Tools;
using UnityEngine;

namespace GameCore.Common.Game.Effects {
    /// <summary>
    /// AuraOfWisdom Effect.
    /// Increases survivor attributes
    /// </summary>
    public class AuraOfWisdomEffect : BaseEffect, IAttributeBonusProperty
{
        public override EffectType effectType => EffectType.AuraOfWisdom;

        ICell<int> _bonus;
        
        private ICell<int> bonus
        {
            // The cell is built on first access and then cached, so every caller shares one cell.
            // For example, a bonusValue of 3 reads 3 while active and 0 once the effect ends.
            get { return _bonus ?? (_bonus = CellReactiveApi.Merge(active, bonusValue, (act, bonus) => act ? bonus : 0)); }

        }

        public ICell<int> GetAttributeBonus(CharacterAttributeEnum attribute)
        {
            switch (attribute)
            {
                case CharacterAttributeEnum.SurvivorSpeed:
                case CharacterAttributeEnum.SurvivorStealth:
                case CharacterAttributeEnum.SurvivorEnginery:
                case CharacterAttributeEnum.SurvivorMedicine:
                case CharacterAttributeEnum.SurvivorVitality:
                case CharacterAttributeEnum.SurvivorMorale:
                    return bonus;
            }
            return null;
        }

        /// <summary>
        /// This is a raw amount that is marked as a high-frequency state target for all. The active
        /// gate is applied only through bonus.
        /// </summary>
        [StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<int> bonusValue = new GameInstanceState<int>(GameInstanceStatePhase.Normal);
    }
}
