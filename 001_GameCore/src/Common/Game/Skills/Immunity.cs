/*
 * On the server only, fixes the durations of the carrier's grenade-stun, holy-water and slow
 * effects to the skill value once at activation.
 */
namespace GameCore.Common.Game.Skills
{
    public class Immunity : BaseSkill
    {
        #region Overrides of SkillObject
        
        protected override void ActivateInner()
        {
            if (!carrier.isServer) return;
            carrier.PlayerEffects.GrenadeStunEffect.FixDuration(skill.value);
            carrier.PlayerEffects.HolyWaterEffect.FixDuration(skill.value);
            carrier.PlayerEffects.SlowEffect.FixDuration(skill.value);
        }

        #endregion
    }
}
