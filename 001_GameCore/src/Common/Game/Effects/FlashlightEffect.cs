/*
 * Holds a synced vision debuff value for the carrier under EffectType.Flashlight. No code in this
 * class writes it; the class only stores the cell and releases it on Dispose.
 */
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Effects
{
    public class FlashlightEffect : BaseEffect
    {
        [StateTarget(StateTargetTypes.All)]
        public GameInstanceState<float> visionDebuff = new GameInstanceState<float>();

        public override EffectType effectType
        {
            get { return EffectType.Flashlight; }
        }

        public override void Dispose()
        {
            if (Disposed) return;
            this.visionDebuff.DisposeSafe(ref this.visionDebuff);
            base.Dispose();
        }
    }
}
