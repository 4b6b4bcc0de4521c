/*
 * Limits the HealSelf ability with charges. A use costs nothing when, at its start, some effect on
 * the carrier grants IAllowProperty of IHealSelfAction.
 */
using GameCore.Common.Game.Abilities;

namespace GameCore.Common.Game.Skills
{
    public class SelfHealing : ActiveSkill, IAllowProperty<IHealSelfAction>
    {
        #region Overrides of SkillObject

        protected override BaseAbility GetAbility()
        {
            return carrier.PlayerAbilities.GetAbility<HealSelf>(false);
        }

        protected override bool CheckFreeUse()
        {
            // Called when the ability starts; true if any such effect's Allow is currently true.
            return carrier.GetPropertyAnyEffect<IAllowProperty<IHealSelfAction>>(p => p.Allow.value).value;
        }

        #endregion
        
    }
}
