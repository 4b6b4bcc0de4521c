using GameCore.Common.Game.Effects;
using GameCore.Data;

namespace GameCore.Common.Game.Skills
{
    /// <summary>
    /// Slows the level's first maniac while that maniac is within the carrier's vision distance and
    /// the carrier is Normal or Wounded, and cancels the slowdown otherwise.
    /// </summary>
    public class ManiacSlowdown :BaseSkill
    {
        #region Overrides of SkillObject

        protected override void ActivateInner()
        {
            // Requires the level to contain at least one maniac; only index 0 is affected.
            var maniac = carrier.level.maniacs[0];
            var dist = carrier.level.LevelDistances.GetDistanceCell(carrier, maniac);
            // This runs on client and server alike, and the threshold is the carrier's
            // visionDistance.
            var distCond = dist.Map(dist1 => dist1 <= carrier.data.visionDistance).AddTo(connections);
            // Both parts must hold: for example, the maniac is in range but the carrier is in any
            // state other than Normal or Wounded, so the result is false.
            var cond = distCond.Merge(carrier.state, (cond1, state) => {
                                                              if (!cond1) return false;
                                                              if (state != PlayerState.Normal && state != PlayerState.Wounded) return false;
                                                              return true;
                                                          }).AddTo(connections);
            cond.Bind(val => {
                          if (val)
                          {
                              // The slowdown amount is the skill value, set each time the effect
                              // starts.
                              maniac.PlayerEffects.StartEffect<ManiacSlowdownEffect>(ef => ef.slowdownValue.value = skill.value);
                          }
                          else
                          {
                              maniac.PlayerEffects.CancelEffect<ManiacSlowdownEffect>();
                          }
                      }).AddTo(connections);
        }

        #endregion
    }
}
