/*
 * On the server, at activation, starts a FacesOfDeathEffect on every survivor with deathTimeDelta
 * set to the skill value. No subscription is kept, so the effects are not tied to this skill's
 * connections.
 */
using GameCore.Common.Game.Effects;
using GameCore.Data;

namespace GameCore.Common.Game.Skills
{
    public class FacesOfDeath : BaseSkill
    {
        #region Overrides of SkillObject
        
        protected override void ActivateInner()
        {
            if (!carrier.isServer) return;
            foreach (var survivor in carrier.level.survivors)
            {
                survivor.PlayerEffects.StartEffect<FacesOfDeathEffect>(val => val.deathTimeDelta.value = skill.value);
            }
        }

        #endregion
    }
}
