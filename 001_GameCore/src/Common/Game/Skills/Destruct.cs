/*
 * Makes generator destruction a limited-charge ability. With no free-use check, every completed
 * DestroyGenerator use spends one charge.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Skills
{
    public class Destruct : ActiveSkill, IAllowProperty<IDestroyGeneratorAction>
    {
        #region Overrides of SkillObject

        protected override BaseAbility GetAbility()
        {
            return carrier.PlayerAbilities.GetAbility<DestroyGenerator>(false);
        }

        #endregion
    }
}
