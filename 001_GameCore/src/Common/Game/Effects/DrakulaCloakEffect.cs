/*
 * Invisibility that also runs a BrokenHeartEffect on the carrier while it lasts. The companion
 * effect is started and cancelled after the base server steps.
 */
namespace GameCore.Common.Game.Effects
{
    public class DrakulaCloakEffect : InvisibilityEffect
    {
        protected override void OnServerStart()
        {
            base.OnServerStart();
            carrier.PlayerEffects.StartEffect<BrokenHeartEffect>();
        }

        protected override void OnServerCancel()
        {
            base.OnServerCancel();
            carrier.PlayerEffects.CancelEffect<BrokenHeartEffect>();
        }
    }
}
