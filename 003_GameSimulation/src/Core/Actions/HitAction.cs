using System.Collections;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.Info;

namespace GameSimulation.Core.Actions {
    /// <summary>
    /// Applies hit effects to the target according to its state; only Normal and Wounded targets get
    /// effects, any other state leaves the target untouched.
    /// </summary>
    public static class HitAction {
        public static IEnumerator Process(HitInfo hitInfo) {
            // A hit that deals no damage ends the coroutine without yielding, so no effect starts.
            if (!hitInfo.damage)
                yield break;
            switch (hitInfo.target.state.value) {
                case PlayerState.Normal:
                    if (hitInfo.instant) {
                        hitInfo.target.PlayerEffects.StartEffect<WoundedEffect>(0f);
                        hitInfo.target.PlayerEffects.StartEffect<StunnedEffect>(0f);
                    } else {
                        hitInfo.target.PlayerEffects.StartEffect<WoundedEffect>(0f);
                        // Non-instant hits on a standing player grant adrenaline with 5f instead
                        // of a stun.
                        hitInfo.target.PlayerEffects.StartEffect<AdrenalineEffect>(5f);
                    }
                    break;
                case PlayerState.Wounded:
                    hitInfo.target.PlayerEffects.StartEffect<WoundedEffect>(0f);
                    hitInfo.target.PlayerEffects.StartEffect<StunnedEffect>(0f);
                    break;
            }       
        }
    }
}
