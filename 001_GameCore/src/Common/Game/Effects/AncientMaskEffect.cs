/*
 * While active on the server, the carrier takes on the character id of a randomly chosen survivor
 * and runs a BrokenHeartEffect alongside. It also watches the carrier's current ability, so any
 * ability flagged willTurnOffAncientMask cancels the mask. Cancel reverses each step: the
 * companion effect is cancelled, the id goes back to the carrier's own, and the ability listener
 * is released.
 */
using System;
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Effects
{
    public class AncientMaskEffect : BaseEffect, IStealthProperty
    {
        /// <summary>
        /// Synced to all state targets. It holds a survivor's id while the mask runs and the
        /// carrier's own id after cancel.
        /// </summary>
        [NonSerialized]
        [StateTarget(StateTargetTypes.All)]
        public GameInstanceState<int> charaId = new GameInstanceState<int>();

        private IDisposable _anyActionDisp;
        
        public override EffectType effectType
        {
            get { return EffectType.Mask; }
        }

        protected override void OnLocalStart()
        {
            base.OnLocalStart();
            ClearCache();
        }

        protected override void OnLocalCancel()
        {
            base.OnLocalCancel();
            ClearCache();
        }

        protected override void OnServerStart()
        {
            base.OnServerStart();
            carrier.PlayerEffects.StartEffect<BrokenHeartEffect>();
            var player = carrier.level.survivors.Random();
            charaId.value = player.data.id;
            ClearCache();

            // Dropping any earlier subscription first keeps a restart from leaving two listeners
            // that call Cancel.
            if (_anyActionDisp != null)
            {
                _anyActionDisp.Dispose();
                _anyActionDisp = null;
            }

            _anyActionDisp = carrier.PlayerAbilities.CurrentAbility.ListenUpdates(ability =>
            {
                // A null current ability is ignored; only an ability with willTurnOffAncientMask
                // set ends the mask.
                if (ability == null)
                    return;
                if (ability.willTurnOffAncientMask)
                {
                    Cancel();
                }
            });
        }

        protected override void OnServerCancel()
        {
            base.OnServerCancel();
            carrier.PlayerEffects.CancelEffect<BrokenHeartEffect>();
            charaId.value = carrier.data.id;
            ClearCache();

            if (_anyActionDisp != null)
            {
                _anyActionDisp.Dispose();
                _anyActionDisp = null;
            }
        }

        private void ClearCache()
        {
            carrier.PlayerMovement.Controller = null;
        }

        public override void Dispose()
        {
            if (Disposed) return;
            base.Dispose();
        }
    }
}
