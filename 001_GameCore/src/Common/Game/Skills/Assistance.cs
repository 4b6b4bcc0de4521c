/*
 * On the server only, keeps an AssistanceEffect on the carrier while at least one survivor is
 * wounded, and sets the effect's speed from the skill value.
 */
using GameCore.Common.Game.Effects;

namespace GameCore.Common.Game.Skills
{
    public class Assistance : BaseSkill
    {
        #region Overrides of SkillObject

        protected override void ActivateInner()
        {
            if (!carrier.isServer) return;
            carrier.PlayerEffects.BindEffect<AssistanceEffect>(carrier.level.woundedSurvivors.Map(val => val > 0),
                ef => ef.speed.value = skill.value).AddTo(connections);
        }

        #endregion
    }
}
