/*
 * Runs a progress-style ability that repeats its inner step against one target until the target
 * reports done or stops allowing the trigger. The ability then finishes with Done or Cancel. Only
 * the server or a bot drives this loop. Other peers just idle, once per update, until stopped from
 * outside. While the ability is triggered, the carrier is registered on the target as an actor
 * under the ability's property.
 */
using System.Collections;
using System.Collections.Generic;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;

namespace GameCore.Common.Game.Abilities {
    public abstract class BaseProgressAbility : BaseAbility {
        public override bool needReturnAfterTriggerAnotherAbility => true;
        public override bool mayReturnAfterTriggerThisAbility => false;

        /// <summary>
        /// A shared interned false cell, so a progress ability never reports itself as being in
        /// cooldown.
        /// </summary>
        protected override ICell<bool> Check_IsInCooldown() {
            return StaticCell<bool>.Intern(false);
        }

        public BaseProgressAbility(AbilityData data)
            : base(data) {
        }

        /// <summary>
        /// isDone and canTrigger are read once before the loop, so a target that is already done
        /// finishes at once without running ProcessInner. A target that cannot be triggered and is
        /// not done is cancelled.
        /// </summary>
        protected override IEnumerator Process() {
            if (isServer || isBot) {
                var isDone = CurrentTargetStatus.value.IsDone.value;
                var canTrigger = CurrentTargetStatus.value.CanTrigger.value;
                while (canTrigger && !isDone) {
                    innerCoro = level.scheduler.StartCoroutine(ProcessInner());
                    yield return innerCoro;
                    // Waits one update after each inner run before re-reading the target status,
                    // so the new status values are seen.
                    yield return WaitForNextUpdateCoro.Wait();
                    canTrigger = CurrentTargetStatus.value.CanTrigger.value;
                    isDone = CurrentTargetStatus.value.IsDone.value;
                }

                if (isDone)
                    Done(CurrentTargetStatus.value.Target);
                else
                    Cancel();
                yield break;
            }

            // Non-server, non-bot peers never end this coroutine on their own.
            while (true)
                yield return WaitForNextUpdateCoro.Wait();
        }

        protected override void OnTriggered(GameInstance target) {
            target.AddActor(carrier, Property);
        }

        protected override void OnStopped(GameInstance target) {
            target.RemoveActor(carrier, Property);
        }

        public override void Dispose() {
            // Returns early on a second call, so base.Dispose runs at most once per instance.
            if (Disposed)
                return;

            base.Dispose();
        }
    }
}
