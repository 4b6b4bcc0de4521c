/*
 * Ties a key item to its carrier's FreeSelf ability. On the client, applying the key starts
 * FreeSelf, unless another ability is already running. Whenever the carrier changes, listeners are
 * attached to that ability. On trigger, the key records whether any effect or skill currently
 * allows the action for free. On completion, it calls Trigger unless such an allowance was found,
 * then clears the flag.
 */
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using UniRx;
using ZergRush.ReactiveCore;

namespace GameCore.Common.Game.Items
{
    public class Key : BaseItem, IAllowProperty<IFreeSelfAction>
    {
        public ICell<bool> Allow => StaticCell<bool>.Intern(true);
        
        public Key(ItemData data) : base(data)
        {}

        protected override void ApplyClientInternal(PlayerObject carrier)
        {
            if (carrier.PlayerAbilities.CurrentAbility.value != null) return;
            var freeSelf = carrier.PlayerAbilities.GetAbility<FreeSelf>();
            carrier.PlayerMovement.Input(freeSelf, carrier);
        }

        private bool _freeUse;

        protected override void OnCarrierChangedInternal(PlayerObject player)
        {
            // Cleared first so a flag left from a previous carrier cannot skip the next Trigger;
            // any early return below leaves the key without listeners.
            _freeUse = false;
            if (player == null) return;
            if (player.Disposed) return;
            if (player.level.Disposing) return;
            var freeSelf = player.PlayerAbilities.GetAbility<FreeSelf>();
            if (freeSelf == null || freeSelf.Disposed) return;
            freeSelf.triggerStream.Listen(() =>
            {
                // Для бонус от предметов
                _freeUse = carrier.value.GetPropertyAnyEffect<IAllowProperty<IFreeSelfAction>>(
                    p => p.Allow.value).value;
                // Для бонус от навыка
                if (!_freeUse)
                    _freeUse = carrier.value.GetPropertyAnySkill<IAllowProperty<IFreeSelfAction>>(
                        p => p.Allow.value).value;
            }).AddTo(carrierTails);

            freeSelf.doneStream.Listen((val) =>
            {
                if (_freeUse == false)
                {
                    Trigger();
                }

                _freeUse = false;
            }).AddTo(carrierTails);
        }

        protected override void ApplyInternal(PlayerObject target)
        {}

        protected override BaseItemAbility GetAbility(PlayerObject carrier)
        {
            return carrier.PlayerAbilities.GetAbility<UseKeyAbility>();
        }
    }
}
