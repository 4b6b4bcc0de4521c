/*
 * Carries a synced unlockBonus and offers it as the bonus for the SurvivorStealth attribute only;
 * other attributes get null.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public class UnlockItemEffect : BaseEffect, IAttributeBonusProperty
    {
        [StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<int> unlockBonus = new GameInstanceState<int>();

        public override EffectType effectType => EffectType.UnlockItem;

        public override void Dispose()
        {
            if (Disposed) return;
            // Disposes the synced bonus before the base class disposes the remaining states and
            // streams.
            unlockBonus.Dispose();
            unlockBonus = null;
            base.Dispose();
        }

        public ICell<int> GetAttributeBonus(CharacterAttributeEnum attribute)
        {
            switch (attribute)
            {
                case CharacterAttributeEnum.SurvivorStealth: return unlockBonus;
                default: return null;
            }
        }
    }
}
