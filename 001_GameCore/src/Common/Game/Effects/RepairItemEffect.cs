/*
 * Offers a synced integer repair bonus for the SurvivorEnginery attribute and returns null for
 * every other attribute, under EffectType.RepeairItem. The value is never written in this class,
 * so it keeps its initial value unless set from outside.
 */
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Effects
{
    public class RepairItemEffect : BaseEffect, IAttributeBonusProperty
    {
        [StateTarget(StateTargetTypes.All)]
        public GameInstanceState<int> repairBonus = new GameInstanceState<int>();

        public override EffectType effectType
        {
            get { return EffectType.RepeairItem; }
        }

        public ICell<int> GetAttributeBonus(CharacterAttributeEnum attribute)
        {
            switch (attribute)
            {
                case CharacterAttributeEnum.SurvivorEnginery:
                    return repairBonus;
            }
            return null;
        }

        public override void Dispose()
        {
            if (Disposed) return;
            this.repairBonus.DisposeSafe(ref this.repairBonus);
            base.Dispose();
        }
    }
}
