/*
 * Runs one strike per trigger as a coroutine: a pre-recover on the carrier, an attack event, a
 * wait of the hit-result delay, then resolution of the hit. The server and bots compute the result
 * themselves through CheckHitResult and broadcast it. Other clients poll each update until
 * ApplyHitResult delivers a result and sets _canEnd. After each strike, Process decides on the
 * local side whether to repeat, hand the repeat to the network, end or cancel. RemoteProcess
 * replays strikes for a remote copy until ForceDone sets _done, and subclasses shape timings and
 * outcomes by overriding HitResult, CheckHitResult and the recover members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameSimulation.Utils;
using GameCore.Tools;
using GameCore.Data;
using GameCore.Data.Info;
using GameCore.Data.MapObjects;
using GameCore.Multiplayer;
using ZergRush;

namespace GameCore.Common.Game.Abilities
{
    public abstract class BaseHit : BaseAbility
    {
        /// <summary>
        /// Last hit result; written by HitResult on the server or bots, and by ApplyHitResult when
        /// a result is delivered.
        /// </summary>
        protected Cell<HitResultTypes> _hit = new Cell<HitResultTypes>();
        /// <summary>
        /// Set when a result has been applied, which releases the wait in ProcessInner; it is reset
        /// right after, so the next strike waits again.
        /// </summary>
        protected bool _canEnd = false;
        /// <summary>
        /// Set by ForceDone to stop the RemoteProcess loop; cleared at the start of each
        /// RemoteProcess run.
        /// </summary>
        protected bool _done = false;

        public ICell<HitResultTypes> hit { get { return _hit; } }

        public override bool needReturnAfterTriggerAnotherAbility { get { return false; } }
        public override bool mayReturnAfterTriggerThisAbility { get { return false; } }

        /// <summary>
        /// When true, the carrier gets GetRecover() after the strike resolves, except on a remote
        /// copy.
        /// </summary>
        protected virtual bool _hasPostRecover
        {
            get { return false; }
        }

        /// <summary>
        /// Inactive by default; Hit and BreakGenerator override this with a constant true.
        /// </summary>
        protected override ICell<bool> Check_IsActive()
        {
            return StaticCell<bool>.Intern(false);
        }

        public virtual float GetRecover()
        {
            return 0f;
        }

        /// <summary>
        /// Recover given to the carrier at the start of every strike, before the attack event is
        /// sent.
        /// </summary>
        public float preRecover = 0f;

        /// <summary>
        /// Pending cooldown wait for bot or offline repeats, kept so cancel and dispose can stop
        /// it.
        /// </summary>
        private Coro _cdCoro;

        public BaseHit(AbilityData data) : base(data) { }

        public virtual float GetHitResultDelay()
        {
            return prepare;
        }

        public virtual HitResultTypes CheckHitResult(GameInstance target)
        {
            return HitResultTypes.SuccessNormal;
        }

        /// <summary>
        /// Called when a result is delivered; _canEnd lets a client waiting in ProcessInner move on
        /// to HitResult.
        /// </summary>
        public override void ApplyHitResult(HitResultTypes hit)
        {
            _canEnd = true;
            _hit.value = hit;
        }

        /// <summary>
        /// The order matters because HitResult reads _hit, which on clients is only filled by
        /// ApplyHitResult, so the strike must not resolve before that arrives.
        /// </summary>
        protected override IEnumerator ProcessInner()
        {
            carrier.Recover(preRecover);
            level.scheduler.StartCoroutine(Prepare());
            yield return WaitForSecondsCoro.Wait(GetHitResultDelay());
            // Clients announce the wait once, and only if the result did not already arrive during
            // the delay; the server and bots never wait because they compute the result
            // themselves.
            if (!_canEnd && !isServer && !isBot)
            {
                startedWaitngForHitResult.Send(CurrentTargetStatus.value.Target);
            }
            while (!_canEnd && !isServer && !isBot)
            {
                yield return WaitForNextUpdateCoro.Wait();
            }
            _canEnd = false;
            if (!isRemote && _hasPostRecover)
            {
                carrier.Recover(GetRecover());
            }
            HitResult();
        }
        
        protected virtual IEnumerator Prepare()
        {
            // Only sends the attack event; it runs as its own coroutine so the delay in
            // ProcessInner starts at once.
            carrier.attackStream.Send(CurrentTargetStatus.value.Target);
            yield break;
        }

        protected override IEnumerator Process()
        {
            // For Hit this is 0.5 + 2 = 2.5 seconds, and the same value is passed on as the delay
            // before the next repeat.
            cooldownTime.value = prepare + cooldown;
            innerCoro = level.scheduler.StartCoroutine(ProcessInner());
            yield return innerCoro;
            if (CurrentTargetStatus.value.IsDone.value) Done(CurrentTargetStatus.value.Target);
            // The online local player does not repeat by itself; it passes the target and cooldown
            // on through repeatableEndedPath.
            if (isLocal && !IsOfflineLocal && repeatable && !CurrentTargetStatus.value.IsDone.value && CurrentTargetStatus.value.IsTargetValid.value && CurrentTargetStatus.value.IsTargetWithinAvailableRange.value && IsCarrierInValidState.value && IsActive.value)
            {
                level.Logger.Log(() => "Resend with cd = " + cooldownTime.value, LogSettings.Abilities, LogSettings.Max);
                repeatableEndedPath.Send(CurrentTargetStatus.value.Target, cooldownTime.value);
            }
            else if ((isBot || IsOfflineLocal) && repeatable && !CurrentTargetStatus.value.IsDone.value && CurrentTargetStatus.value.IsTargetValid.value && CurrentTargetStatus.value.IsTargetWithinAvailableRange.value && IsCarrierInValidState.value && IsActive.value)
            {
                // Bots and offline play repeat locally after the cooldown and recheck the target
                // and carrier at that point, because either may have changed during the wait.
                _cdCoro = carrier.level.scheduler.StartCoroutine(BotWaitForCdOfRepeatable(cooldownTime.value, () =>
                {
                    if (!CurrentTargetStatus.value.IsDone.value && CurrentTargetStatus.value.IsTargetValid.value && CurrentTargetStatus.value.IsTargetWithinAvailableRange.value && IsCarrierInValidState.value && IsActive.value)
                    {
                        Trigger(CurrentTargetStatus.value.Target);
                    }
                }));
            }
            else
            {
                // No repeat: the server, bots and offline play report the end, while other sides
                // cancel.
                if (isServer || isBot || IsOfflineLocal)
                    processEnded.Send(CurrentTargetStatus.value.Target);
                else if (isLocal || isRemote || isBot)
                    Cancel(false);
            }
        }

        protected override void CancelInner()
        {
            base.CancelInner();

            if (_cdCoro != null)
            {
                carrier.level.scheduler.StopCoroutine(_cdCoro);
                _cdCoro = null;
            }
        }

        /// <summary>
        /// _cdCoro is cleared before the callback, so a later cancel or dispose does not try to
        /// stop a coroutine that has already finished.
        /// </summary>
        protected IEnumerator BotWaitForCdOfRepeatable(float cd, Action callback)
        {
            yield return WaitForSecondsCoro.Wait(cd);
            _cdCoro = null;
            callback();
        }

        /// <summary>
        /// A strike starts only when cooldownTime is at or below zero, checked once per update, so
        /// a non-repeatable ability runs at most one strike.
        /// </summary>
        protected override IEnumerator RemoteProcess()
        {
            _done = false;
            var everStarted = false;
            while ((everStarted == false || repeatable) && _done == false)
            {
                if (cooldownTime.value <= 0f)
                {
                    cooldownTime.value = prepare + cooldown;
                    innerCoro = level.scheduler.StartCoroutine(ProcessInner());
                    everStarted = true;
                    yield return innerCoro;
                }
                else
                {
                    yield return WaitForNextUpdateCoro.Wait();
                }
            }

            // A forced end stops any running strike and the main coroutine before reporting done;
            // a normal end reports processEnded instead.
            if (_done)
            {
                if (innerCoro != null)
                {
                    level.scheduler.StopCoroutine(innerCoro);
                    innerCoro = null;
                }

                if (mainCoro != null)
                {
                    level.scheduler.StopCoroutine(mainCoro);
                    mainCoro = null;
                }
                OnDone();
                doneStream.Send(CurrentTargetStatus.value.Target);
            }
            else
            {
                processEnded.Send(CurrentTargetStatus.value.Target);
            }
        }

        public override void ForceDone()
        {
            _done = true;
        }

        protected virtual void HitResult()
        {
            // Only the server and bots decide the result here and send it on hitResultCheckStream;
            // elsewhere _hit keeps what ApplyHitResult set.
            if (isServer || isBot)
            {
                _hit.value = CheckHitResult(CurrentTargetStatus.value.Target);
                level.LevelAbilities.hitResultCheckStream.Send(this, CurrentTargetStatus.value.Target, _hit.value);
            }
        }

        public override void Dispose()
        {
            // Guarded by Disposed, so a second call does nothing; the cooldown wait is stopped so
            // its callback cannot Trigger after disposal.
            if (Disposed) return;
            _hit.DisposeSafe(ref _hit);
            if (_cdCoro != null)
                carrier.level.scheduler.StopCoroutine(_cdCoro);
            _cdCoro = null;
            base.Dispose();
        }
    }
}
