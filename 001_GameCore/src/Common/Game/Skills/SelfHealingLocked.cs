/*
 * Limits the HealSelfLocked ability with charges. Without a free-use check, every completed use
 * spends one.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Data;

namespace GameCore.Common.Game.Skills
{
    public class SelfHealingLocked : ActiveSkill, IAllowProperty<IHealSelfLockedAction>
    {
        #region Overrides of SkillObject

        protected override BaseAbility GetAbility()
        {
            return carrier.PlayerAbilities.GetAbility<HealSelfLocked>(false);
        }

        #endregion
    }
}
