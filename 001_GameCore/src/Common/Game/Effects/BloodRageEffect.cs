/*
 * Server-side speed bonus for the maniac that grows while the synced stepping flag is true and
 * decays while it is false, clamped between 0 and MaxSpeedUpBonus. OnServerStart launches a
 * coroutine on the level scheduler that updates speedUp about every 0.2 seconds, and
 * OnServerCancel stops it.
 */
using System.Collections;
using GameCore.Data;
using GameCore.Tools;
using UnityEngine;
using UnityEngine.Serialization;

namespace GameCore.Common.Game.Effects
{
    public class BloodRageEffect : BaseEffect, IPropertyModifierProperty
    {
        private const float CHECK_PERIOD = 0.2f;
        private float _speedUpBonus = 0;
        public float MaxSpeedUpBonus = 0;
        /// <summary>
        /// Maniac speed modifier; holds the clamped bonus last applied.
        /// </summary>
        public GameInstanceState<float> speedUp = new GameInstanceState<float>();
        private ICell<float> _speedIncrease;
        private ICell<float> _speedDecrease;
        [StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<bool> ManiacOnAnyStep = new GameInstanceState<bool>();

        public ICell<float> GetPropertyModifier(CharacterPropertyEnum property)
        {
            switch (property)
            {
                case CharacterPropertyEnum.Maniac_speed: return speedUp;
                default: return null;
            }
        }

        /// <summary>
        /// Resolved on first read, so the carrier must be set by then.
        /// </summary>
        public ICell<float> SpeedIncrease => _speedIncrease ?? (_speedIncrease = carrier.GetProperty(CharacterPropertyEnum.Maniac_steps_speedup));
        public ICell<float> SpeedDecrease => _speedDecrease ?? (_speedDecrease = carrier.GetProperty(CharacterPropertyEnum.Maniac_steps_slowdown));

        public override EffectType effectType => EffectType.BloodRage;

        /// <summary>
        /// Visibility follows the stepping flag rather than the duration.
        /// </summary>
        public override ICell<bool> IsShown => ManiacOnAnyStep;

        public BloodRageEffect(float maxSpeedUpBonus)
        {
            MaxSpeedUpBonus = maxSpeedUpBonus;
        }

        private ConnectionCollector _connections = new ConnectionCollector();

        protected override void OnServerStart()
        {
            _connections.Dispose();
            _coro = carrier.level.scheduler.StartCoroutine(ChangeSpeed(CHECK_PERIOD));
        }
    
        private Coro _coro;
    
        private IEnumerator ChangeSpeed(float period)
        {
            var prev = ManiacOnAnyStep.value;
            
            float appliedTimer = 0f;
            float eTime = 0f;
            while(!carrier.level.Disposing)
            {
                var elapsedTime = carrier.level.timer.deltaTime;
                eTime += elapsedTime;
                appliedTimer -= elapsedTime;
                bool val = ManiacOnAnyStep.value;
                // A flip of the flag forces an immediate update, and the time gathered since the
                // last update is then credited at the new flag's rate.
                if (val != prev)
                {
                    prev = val;
                    appliedTimer = 0;
                }
                if (appliedTimer <= 0)
                {
                    // Example: increase 0.5 per second while stepping for 0.2 seconds adds 0.1;
                    // with MaxSpeedUpBonus 0.3 the cap is reached after 0.6 seconds.
                    _speedUpBonus += val ? SpeedIncrease.value * eTime : -SpeedDecrease.value * eTime;
                    _speedUpBonus = Mathf.Clamp(_speedUpBonus, 0, MaxSpeedUpBonus);
                    speedUp.value = _speedUpBonus;
                    appliedTimer = period;
                    eTime = 0f;
                }
                // After an update appliedTimer equals the period, so each pass yields here and the
                // loop never spins within one frame; it ends once the level disposes.
                if (appliedTimer > 0) yield return WaitForNextUpdateCoro.Wait();
            }
        }

        protected override void OnServerCancel()
        {
            // The accumulated bonus is left as is, so a later start resumes from it.
            if (_coro != null)
            {
                carrier.level.scheduler.StopCoroutine(_coro);
                _coro = null;
            }
            _connections.Dispose();
        }

        public override void Dispose()
        {
            if (Disposed) return;
            speedUp.DisposeSafe(ref speedUp);
            _coro = null;
            _connections.Dispose();
            _connections = null;
            base.Dispose();
        }
    }
}
