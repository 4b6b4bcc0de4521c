/*
 * On the server, watches the carrier's current ability and calls Cancel when an ability flagged
 * willTurnOffInvisibility comes through, ignoring null. Both server start and local start clear
 * expectingInvisibility on the carrier. Server cancel and Dispose release the ability listener.
 */
using System;
using GameCore.Common.Game.Abilities;
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public class InvisibilityEffect : BaseEffect, IInvisibilityProperty
    {
        private IDisposable _anyActionDisp;

        public override EffectType effectType
        {
            get { return EffectType.Invisibility; }
        }

        protected override void OnServerStart()
        {
            // An earlier subscription is disposed first, so repeated starts keep only one
            // listener.
            if (_anyActionDisp != null)
            {
                _anyActionDisp.Dispose();
                _anyActionDisp = null;
            }

            _anyActionDisp = carrier.PlayerAbilities.CurrentAbility.ListenUpdates(ability =>
            {
                if (ability == null)
                    return;
                if (ability.willTurnOffInvisibility)
                {
                    Cancel();
                }
            });
            carrier.PlayerProperties.expectingInvisibility = false;
        }

        protected override void OnServerCancel()
        {
            if (_anyActionDisp != null)
            {
                _anyActionDisp.Dispose();
                _anyActionDisp = null;
            }
        }

        protected override void OnLocalStart()
        {
            base.OnLocalStart();
            carrier.PlayerProperties.expectingInvisibility = false;
        }

        public override void Dispose()
        {
            if (Disposed) return;
            // The listener is also released here, which covers an effect disposed without a server
            // cancel.
            if (_anyActionDisp != null)
            {
                _anyActionDisp.Dispose();
                _anyActionDisp = null;
            }

            base.Dispose();
        }
    }
}
