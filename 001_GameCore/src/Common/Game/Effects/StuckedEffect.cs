/*
 * Stores a distance and a time; the effect reports EffectType.Camper and has no hooks or modifiers
 * of its own.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public class StuckedEffect : BaseEffect
    {
        public float Distance, Time;
        public override EffectType effectType => EffectType.Camper;

        public StuckedEffect(float distance, float time)
        {
            Distance = distance;
            Time = time;
        }

        private ConnectionCollector _connections = new ConnectionCollector();

        public override void Dispose()
        {
            if (Disposed) return;
            _connections.Dispose();
            _connections = null;
            base.Dispose();
        }
    }
}
