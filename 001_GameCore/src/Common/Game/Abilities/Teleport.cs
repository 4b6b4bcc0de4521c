/*
 * Catches a survivor from level.survivors. A target is valid while the player is Stunned and done
 * once it is Locked. ProcessInner calls Recover for the carrier, sends the "Evil Lift" special
 * action and starts TickLocalProgress. That coroutine fills the target's teleportProgress over
 * GetHitResultDelay, which is PropertyPower. After it ends, a client that is not a bot waits for
 * _canEnd. Then the code adds a ManiacCatch stat and calls HitResult. CancelInner stops the
 * progress coroutine, and both finishing and Dispose clear its reference.
 */
using System.Collections;
using System.Collections.Generic;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using ZergRush.ReactiveCore;
using GameCore.Data;
using GameCore.Multiplayer;
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Stats;

namespace GameCore.Common.Game.Abilities
{
    public class Teleport : BaseHit
    {
        /// <summary>
        /// Holds the running progress coroutine; stopped on Cancel, cleared when the coroutine
        /// finishes and on Dispose.
        /// </summary>
        Coro _progressCoro;

        public override bool needReturnAfterTriggerAnotherAbility => true;
        public override bool mayReturnAfterTriggerThisAbility => false;
        public override bool remoteWalking => true;
        public override float range => 3f;

        protected override CharacterPropertyEnum Property => CharacterPropertyEnum.Maniac_teleport_time;

        public override ICell<bool> IsSilent => _isSilent ??= carrier.GetPropertyAny<ISilenceProperty>();

        public class TeleportTargetStatus : BaseAbilityTargetStatus
        {
            public TeleportTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph = null) : base(ability, target, parentGraph)
            {
            }

            protected override ICell<bool> Check_IsTargetValid()
            {
                var player = (PlayerObject) Target;
                // The lambda ignores its state argument and asks the player through CheckState.
                // The state cell serves only as the trigger for recalculation.
                return player.state.MapInGraph(UpdateGraph, state => player.CheckState(PlayerState.Stunned));
            }

            protected override ICell<bool> Check_IsDone()
            {
                var player = (PlayerObject) Target;
                return player.state.MapInGraph(UpdateGraph, state => player.CheckState(PlayerState.Locked));
            }

            protected override ICell<float> Check_Progress()
            {
                return ((PlayerObject) Target).teleportProgress;
            }
        }

        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null)
        {
            return new TeleportTargetStatus(this, target, parentGraph);
        }

        protected override ICell<bool> Check_IsActive()
        {
            return StaticCell<bool>.Intern(true);
        }

        public override bool needsStatusObject => true;

        public Teleport(AbilityData data) : base(data)
        {
            preRecover = 1;
        }

        public override float GetHitResultDelay()
        {
            // PropertyPower serves both as the argument to the first Recover call and as the fill
            // duration for TickLocalProgress.
            return PropertyPower;
        }

        protected override IEnumerator ProcessInner()
        {
            // Recover is called twice: first with the hit delay, then with 3.
            carrier.Recover(GetHitResultDelay());
            carrier.specialActionStream.Send("Evil Lift");
            carrier.Recover(3);
            // Kept in _progressCoro so CancelInner can stop it. Yielding on it waits until it
            // finishes.
            _progressCoro = carrier.level.scheduler.StartCoroutine(TickLocalProgress(GetHitResultDelay()));
            yield return _progressCoro;
            // If _canEnd is already true, there is no wait. The server and bots go straight on,
            // and only other instances announce the target and poll once per update.
            if (!_canEnd)
            {
                if (!isServer && !isBot)
                {
                    startedWaitngForHitResult.Send(CurrentTargetStatus.value.Target);
                    while (!_canEnd)
                    {
                        yield return WaitForNextUpdateCoro.Wait();
                    }
                }
            }

            // Reset before the next run. The stat is added on every completed run, before
            // HitResult decides the result.
            _canEnd = false;
            carrier.PlayerStats.AddStat(PlayerStat.ManiacCatch, 1);
            HitResult();
        }

        protected override void CancelInner()
        {
            base.CancelInner();

            // The progress coroutine runs beside innerCoro, so it is stopped with it.
            if (_progressCoro != null)
            {
                level.scheduler.StopCoroutine(_progressCoro);
                _progressCoro = null;
            }
        }

        IEnumerator TickLocalProgress(float duration)
        {
            var progress = ((PlayerObject) CurrentTargetStatus.value.Target).teleportProgress;
            // Starts from the current value and does not reset it, so a value already at 1 or
            // above ends the loop at once.
            while (progress.value < 1)
            {
                // Each update adds deltaTime / duration. For example, 0.05 / 2 = 0.025 per update,
                // so about 40 updates fill from 0 to 1.
                progress.value += carrier.level.timer.deltaTime / duration;
                yield return WaitForNextUpdateCoro.Wait();
            }

            // Cleared on natural completion, so CancelInner does not stop a finished coroutine.
            _progressCoro = null;
        }

        protected override List<GameInstance> CollectTargets()
        {
            // A new list of every survivor in the level is built on each call.
            return level.survivors.ConvertAll(val => (GameInstance) val);
        }

        public override void Dispose()
        {
            // Repeat calls return early. The coroutine reference is dropped before base disposal.
            if (Disposed) return;
            _progressCoro = null;
            base.Dispose();
        }
    }
}
