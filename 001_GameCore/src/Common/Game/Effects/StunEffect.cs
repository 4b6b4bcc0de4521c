/*
 * Base for effects that deny movement; it reports the Stunned type unless overridden, and on the
 * server clears the carrier's expectingBeStunned flag once the effect starts.
 */
using GameCore.Data;

namespace GameCore.Common.Game.Effects
{
    public abstract class StunEffect : BaseEffect, IDenyProperty<IMoveAction>, IPropertyCarrier
    {
        public ICell<bool> Deny { get { return StaticCell<bool>.Intern(true); } }

        public override EffectType effectType => EffectType.Stunned;

        protected override void OnServerStart()
        {
            base.OnServerStart();
            carrier.expectingBeStunned.value = false;
        }
    }
}
