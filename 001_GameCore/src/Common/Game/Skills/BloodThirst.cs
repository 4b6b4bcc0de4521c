/*
 * On the server only, keeps a BloodThirstEffect on the carrier while any survivor is wounded, with
 * the effect's speed set to the skill value.
 */
using GameCore.Common.Game.Effects;

namespace GameCore.Common.Game.Skills
{
    public class BloodThirst : BaseSkill
    {
        #region Overrides of SkillObject

        protected override void ActivateInner()
        {
            if (!carrier.isServer) return;
            carrier.PlayerEffects.BindEffect<BloodThirstEffect>(carrier.level.woundedSurvivors.Map(val => val > 0),
            ef =>
            {
                ef.speed.value = skill.value;
            }).AddTo(connections);
        }

        #endregion
    }
}
