/*
 * For every other survivor on the level, starts an AuraOfWisdomEffect while that survivor is
 * within range and the carrier is Normal or Wounded, and cancels the effect when either condition
 * fails. This runs on both client and server.
 */
using GameCore.Common.Game.Effects;
using GameCore.Data;

namespace GameCore.Common.Game.Skills
{
    public class AuraOfWisdom : BaseSkill
    {
        #region Overrides of SkillObject

        /// <summary>
        /// Radius compared against the live distance; 6 unless a subclass overrides it.
        /// </summary>
        public virtual float range
        {
            get {return 6f;}
        }

        protected override void ActivateInner()
        {
            var surviors = carrier.level.survivors;
            // The survivor list is read once at activation, so survivors added later are not
            // covered.
            for (int i = 0, cnt = surviors.Count; i < cnt; i++)
            {
                var surv = surviors[i];
                if (surv == carrier) continue;
                var dist = carrier.level.LevelDistances.GetDistanceCell(carrier, surv);
                var distCond = dist.Map(dist1 => dist1 <= range).AddTo(connections);
                // The result is true only when in range and the carrier's state is Normal or
                // Wounded. Any other carrier state turns the aura off even at distance 0.
                var cond = distCond.Merge(carrier.state, (cond1, state) => {
                    if (!cond1) return false;
                    if (state != PlayerState.Normal && state != PlayerState.Wounded) return false;
                    return true;
                }).AddTo(connections);
                cond.Bind(val => {
                             if (val)
                             {
                                 // The bonus is truncated to int, so a skill value of 3.9 gives 3.
                                 surv.PlayerEffects.StartEffect<AuraOfWisdomEffect>((ef) => ef.bonusValue.value = (int) skill.value);
                             }
                             else
                             {
                                 surv.PlayerEffects.CancelEffect<AuraOfWisdomEffect>();
                             }
                         }).AddTo(connections);

            }
        }

        #endregion
    }
}
