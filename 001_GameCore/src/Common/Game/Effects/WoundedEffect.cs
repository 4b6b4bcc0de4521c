/*
 * Slows a wounded survivor and reports the Wounded player state. The survivor-speed modifier is
 * the carrier's wounded-penalty property, replaced by 0 while the carrier's adrenaline effect is
 * active; maniac speed and the inherited speed field are not used.
 */
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Effects
{
    public class WoundedEffect : MoveSpeedEffect, IStateProperty
    {
        public ICell<PlayerState> State { get { return StaticCell<PlayerState>.Intern(GameCore.Data.PlayerState.Wounded); } }

        public override EffectType effectType => EffectType.Wounded;

        private ICell<float> _conditionalSpeed;

        public override ICell<float> GetPropertyModifier(CharacterPropertyEnum property)
        {
            switch (property)
            {
                case CharacterPropertyEnum.Survivor_speed:
                    // Built once and cached, so the carrier and its adrenaline effect must exist
                    // on the first call. Example: a penalty of 0.2 yields 0.2, or 0 while
                    // adrenaline is active.
                    return _conditionalSpeed ?? (_conditionalSpeed = carrier.GetProperty(CharacterPropertyEnum.Survivor_wounded_penalty).Merge(carrier.PlayerEffects.AdrenalineEffect.active, (spd, adrenaline) => adrenaline ? 0 : spd));
                default: return null;
            }
        }

        public override void Dispose()
        {
            if (Disposed) return;
            _conditionalSpeed.DisposeSafe(ref _conditionalSpeed);
            _conditionalSpeed = null;
            base.Dispose();
        }
    }
}
