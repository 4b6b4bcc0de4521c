/*
 * On the server, a fear multiplier that starts at 1 is driven down to 0 by a scheduled coroutine
 * over a randomly chosen period of 2 to 5, then held at 0. Cancelling stops the coroutine and puts
 * the multiplier back at 1. Other code reads the result through fearMultiplier.
 */
using System.Collections;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using UnityEngine;

namespace GameCore.Common.Game.Effects
{
    public class BrokenHeartEffect : BaseEffect
    {
        private const float minPeriod = 2f;
        private const float maxPeriod = 5f;

        [StateTarget(StateTargetTypes.All)]
        private GameInstanceState<float> _fearMultiplier = new GameInstanceState<float>(1);

        private Coro _process;

        public override EffectType effectType
        {
            get { return EffectType.Heart; }
        }

        public ICell<float> fearMultiplier { get { return _fearMultiplier; } }

        protected override void OnServerStart()
        {
            base.OnServerStart();
            // The period is picked once per start from the level's random source, so each start
            // can fade at a different rate.
            _process = carrier.level.scheduler.StartCoroutine(SlowDampFear(carrier.level.random.GetRandomFromRange(minPeriod, maxPeriod)));
        }

        /// <summary>
        /// Each step subtracts step / period; for period 4 that is 0.05 over 20 steps, 1 to 0.
        /// </summary>
        private IEnumerator SlowDampFear(float period)
        {
            float remaining = period;
            const float step = .2f;
            float dampValue = step / period;
            // remaining counts steps of 0.2, one per update, not real elapsed seconds.
            while (remaining > 0)
            {
                _fearMultiplier.value -= dampValue;
                yield return WaitForNextUpdateCoro.Wait();
                remaining -= step;
            }
            // Writing exactly 0 after the loop makes the end value 0 regardless of float rounding
            // in the repeated subtractions.
            _fearMultiplier.value = 0;
            _process = null;
        }

        protected override void OnServerCancel()
        {
            base.OnServerCancel();
            // _process is null once the coroutine has finished, so only a fade that is still
            // running gets stopped.
            if (_process != null)
            {
                carrier.level.scheduler.StopCoroutine(_process);
                _process = null;
            }
            _fearMultiplier.value = 1f;
        }

        public override void Dispose()
        {
            if (Disposed) return;
            base.Dispose();
        }
    }
}
