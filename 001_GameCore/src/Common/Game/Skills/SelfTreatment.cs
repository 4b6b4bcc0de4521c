/*
 * Limits the FreeSelf ability with charges. A use is free when an effect granting IAllowProperty
 * of IFreeSelfAction allows it at start.
 */
using GameCore.Common.Game.Abilities;

namespace GameCore.Common.Game.Skills
{
    public class SelfTreatment : ActiveSkill, IAllowProperty<IFreeSelfAction>
    {
        #region Overrides of SkillObject

        protected override BaseAbility GetAbility()
        {
            return carrier.PlayerAbilities.GetAbility<FreeSelf>(false);
        }

        protected override bool CheckFreeUse()
        {
            // Evaluated at the start of the ability; the result decides whether the later
            // completion spends a charge.
            return carrier.GetPropertyAnyEffect<IAllowProperty<IFreeSelfAction>>(p => p.Allow.value).value;
        }

        #endregion
        
    }
}
