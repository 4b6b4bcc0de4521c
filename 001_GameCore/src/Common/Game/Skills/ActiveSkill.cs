/*
 * Limits how many times an ability can be used, counting down one charge for each completed use.
 * Activation loads the charge count from the skill value, and the server subscribes to the
 * ability's start and done streams. A use that was judged free when it started costs nothing.
 * Allow reports whether any charge remains.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Data;
using GameCore.Tools;

namespace GameCore.Common.Game.Skills
{
    public class ActiveSkill : BaseSkill
    {
        [StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)] public GameInstanceState<int> count = new GameInstanceState<int>(GameInstanceStatePhase.Normal);

        private ICell<bool> _allow;
        public ICell<bool> Allow
        {
            // Built lazily from count, so it follows every later change: a count of 2 gives true
            // and a count of 0 gives false.
            get { return _allow ?? (_allow = count.Map(c => c > 0)); }
        }

        private bool _freeUse;

        private BaseAbility _ability;
        protected override void ActivateInner()
        {
            count.value = (int) skill.value;
            if (!carrier.isServer) return;
            // On the server the base GetAbility returns null, so a subclass used there has to
            // override it before these subscriptions can be made.
            _ability = GetAbility();

            // Free use is decided when the ability starts, and Trigger reads that flag when the
            // same use is done.
            _ability.triggerStream.Listen(() => { _freeUse = CheckFreeUse(); }).AddTo(connections);
            _ability.doneStream.Listen(val => Trigger()).AddTo(connections);
        }

        protected virtual BaseAbility GetAbility()
        {
            return null;
        }

        protected virtual bool CheckFreeUse()
        {
            return false;
        }

        private void Trigger()
        {
            // A free use keeps its charge, and the count never drops below zero. For example, 3
            // becomes 2 after one use that is not free.
            if (!_freeUse && count.value > 0)
            {
                count.value--;
            }
            // The flag is reset on every completion, so one free decision covers only one use.
            _freeUse = false;
        }

        public override void Dispose()
        {
            if (Disposed) return;
            count.DisposeSafe(ref count);
            _allow.DisposeSafe(ref _allow);
            _ability = null;
            base.Dispose();
        }
    }
}
