/*
 * Holds camper parameters and raises the chance of the fear-scream action by ScreamChanceEnhance.
 * Distance and Time are only stored here.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public class CamperEffect : BaseEffect, IChanceProperty<IFearScreamAction>
    {
        public float Distance, Time, ScreamChanceEnhance;

        public override EffectType effectType => EffectType.Camper;

        /// <summary>
        /// Interns the field's current value at each read, so a changed field shows up on the next
        /// read.
        /// </summary>
        public ICell<float> Chance { get { return StaticCell<float>.Intern(ScreamChanceEnhance); } }

        public CamperEffect(float distance, float time, float screamChanceEnhance)
        {
            Distance = distance;
            Time = time;
            ScreamChanceEnhance = screamChanceEnhance;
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
