/*
 * Runs abilities that are backed by an item. The ability is active while ItemSource holds an item.
 * Its cooldown is the carrier's group cooldown for ItemGroup. Whenever ItemSource changes, the
 * ability moves CurrentSource to the item's drop object and hands its own validation cells to the
 * item, so the item can override the carrier, target and distance checks. Triggering captures the
 * item in _lastSource. Process then runs ProcessInner, where the server applies that item to the
 * target, and emits the target on doneStream. The continuous and throw variants delay that
 * application.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCore.Common.Game.Items;
using GameCore.Data;
using GameCore.Data.Info;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using ZergRush.ReactiveCore;

namespace GameCore.Common.Game.Abilities
{
    public abstract class BaseItemAbility : BaseAbility
    {
        // Special items in different groups has fixed ids, so abilities also should has fixed id to sync battle display with UGC
        public const short SurvivorFirstHardCodedId = 1000;
        public const short ManiacFirstHardCodedId = 1100;

        public abstract ItemGroupTypes ItemGroup { get; }
        public override  bool      needReturnAfterTriggerAnotherAbility { get { return false; } }
        public override  bool      mayReturnAfterTriggerThisAbility     { get { return true; } }
        /// <summary>
        /// Item currently backing the ability; null means inactive, and setting it to null resets
        /// any validation the previous item had overridden.
        /// </summary>
        public Cell<BaseItem>      ItemSource     = new Cell<BaseItem>();
        public virtual   bool ItemOverridesCarrierValidation    { get { return false; } }
        public virtual   bool ItemOverridesTargetValidation    { get { return false; } }
        public virtual   bool ItemOverridesAvailableDistanceValidation    { get { return false; } }

        /// <summary>
        /// Subscription to the current item's carrier updates; replaced on every item change and
        /// released on Dispose.
        /// </summary>
        IDisposable itemDisp;
        /// <summary>
        /// Item captured at trigger time, so coroutines can still apply it after ItemSource has
        /// been cleared.
        /// </summary>
        protected BaseItem _lastSource;

        /// <summary>
        /// The carrier validation cell starts as the negation of ItemOverridesCarrierValidation: a
        /// subclass returning true starts with false until an item writes it.
        /// </summary>
        public BaseItemAbility(short            id) { ability = new AbilityData { id = id };
           _carrierValidationOverride.value = !ItemOverridesCarrierValidation; }

        public override      void       Activate(PlayerObject      carrier,
                                                  CellsGraph        parentGraph)
        {
            base.Activate(carrier, parentGraph);

            // BindHistoric supplies both the previous and new item; the binding lives as long as
            // carrier.tails.
            OrganismWorkReactives.AddTo(
                ItemSource.BindHistoric(OnItemSourceChanged),
                carrier.tails);
        }

        protected override ICell<bool>    Check_IsActive()
        {
            return ItemSource.Map(source => (source != null));
        }

        protected override   ICell<bool>    Check_IsInCooldown()
        {
            // In cooldown while the group's remaining cooldown is above zero, e.g. 0 gives false.
            return carrier.PlayerItems.GroupCooldowns
                          .GetGroupCooldownCell(ItemGroup)
                          .MapInGraph(UpdateGraph, cd => cd > 0);
        }

        protected override   void      OnTriggered(GameInstance target)
        {
            base.OnTriggered(target);

            _lastSource = ItemSource.value;
            // With ItemSource already cleared, the item is recovered from CurrentSource, read as a
            // DropObject whose entity holds it.
            if (_lastSource == null && CurrentSource != null)
            {
                DropObject drop = CurrentSource as DropObject;
                _lastSource = drop.entity.value;
            }
        }

        void OnItemSourceChanged(BaseItem prevItem, BaseItem item)
        {
            // Repeated notifications of the same item change nothing.
            if (prevItem == item) return;

            // The old carrier subscription is dropped first, so the old item's carrier changes can
            // no longer clear the new source.
            itemDisp.DisposeSafe(ref itemDisp);
            CurrentSource = item != null ? item.DropObject : null;

            // Item removed: every validation the previous item overrode is forced back to false,
            // then nothing more is bound.
            if (prevItem != null && item == null)
            {
                if (prevItem.OverridesCarrierValidation)
                {
                    _carrierValidationOverride.value = false;
                }

                for (int i = 0, c = _abilityTargetsStatuses.Count; i < c; i++)
                {
                    IAbilityTargetStatus status = _abilityTargetsStatuses[i];
                    if (prevItem.OverridesTargetValidation)
                        status.TargetValidation.value = false;
                    if (prevItem.OverridesAvailableDistance)
                        status.AvailableDistanceValidation.value = false;
                }

                return;
            }

            if (item == null) return;

            // Hold ability while carrier switch his item slot
            itemDisp = item.carrier.ListenUpdates(
                car =>
                {
                    // Any carrier other than this ability's carrier clears ItemSource, which
                    // re-enters this handler through the binding and resets the overrides.
                    if (car == carrier)
                        return;

                    ItemSource.value = null;
                });

            // The item receives the ability's cells and can write their values from now on.
            item.OverrideCarrierValidation(
                carrier,
                _carrierValidationOverride);

            // Each target status gets its target and distance cells handed to the item as well.
            for (int i = 0, c = _abilityTargetsStatuses.Count; i < c; i++)
            {
                IAbilityTargetStatus status = _abilityTargetsStatuses[i];
                item.OverrideTargetValidation(
                    status.Target,
                    status.TargetValidation);
                item.OverrideAvailableDistanceValidation(
                    carrier,
                    status.Target,
                    status.AvailableDistanceValidation);
            }
        }

        protected override void    CancelInner()
        {
            // Clearing the source deactivates the ability and resets item overrides before base
            // cancellation runs.
            ItemSource.value = null;

            base.CancelInner();
        }

        protected override IEnumerator   ProcessInner()
        {
            if (carrier.isServer)
            {
                // Only the server applies the item; the target is cast to PlayerObject.
                _lastSource.Apply((PlayerObject)CurrentTargetStatus.value.Target);
            }

            yield break;
        }

        protected override IEnumerator Process()
        {
            // innerCoro is stored before waiting on it; doneStream fires only after ProcessInner
            // finishes.
            innerCoro = level.scheduler.StartCoroutine(ProcessInner());
            yield return innerCoro;
            doneStream.Send(CurrentTargetStatus.value.Target);
        }

        protected override IEnumerator RemoteProcess()
        {
            // Remote execution follows the same flow as local.
            return Process();
        }

        protected override   List<GameInstance>    CollectTargets()
        {
            // By default the carrier is the only target.
            return new List<GameInstance> { carrier };
        }
        
        protected override IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null)
        {
            return new BaseItemAbilityTargetStatus(this, target, parentGraph);
        }

        public override  void      Dispose()
        {
            if (Disposed) return;
            itemDisp.DisposeSafe(ref itemDisp);
            // ItemSource is disposed after the carrier subscription it feeds.
            ItemSource.DisposeSafe(ref ItemSource);

            base.Dispose();
        }
        
        /// <summary>
        /// Range and target checks are constants: true unless the ability's item overrides that
        /// check, in which case they start false.
        /// </summary>
        public class BaseItemAbilityTargetStatus : BaseAbilityTargetStatus
        {
            public BaseItemAbilityTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph)
                : base(ability, target, parentGraph)
            {
            }

            protected override ICell<bool> Check_IsTargetWithinAvailableRange()
            {
                return StaticCell<bool>.Intern(!((BaseItemAbility) Ability).ItemOverridesAvailableDistanceValidation);
            }

            protected override ICell<bool> Check_IsTargetValid()
            {
                return StaticCell<bool>.Intern(!((BaseItemAbility) Ability).ItemOverridesTargetValidation);
            }

            public override ICell<bool> IsTargetVisiblilityValid
            {
                get
                {
                    // Cached after first access. A carrier targeting itself is always visible;
                    // otherwise the target is visible while the ThrowAbilityBlock bit is clear.
                    return _isTargetVisiblilityValid ?? (
                        (Ability.carrier != Target)
                            ? _isTargetVisiblilityValid = Ability.carrier.level.LevelVisibility
                                                                       .GetVisibilityCell(Ability.carrier, Target)
                                                                       .Map(
                                                                           visibility => (visibility & VisibilityBlock.ThrowAbilityBlock) == 0)
                            : _isTargetVisiblilityValid = StaticCell<bool>.Intern(true));
                }
            }
        }
    }

    public abstract class BaseContiniousItemAbility : BaseItemAbility
    {
        public BaseContiniousItemAbility(short id) : base(id) { }

        public virtual float PrepareTime { get { return 0.25f;} }

        /// <summary>
        /// Prepare starts without being awaited, then PrepareTime passes, then Apply is awaited, so
        /// with the default 0.25 the item lands at least 0.25 seconds after processing starts.
        /// </summary>
        protected override IEnumerator ProcessInner()
        {
            level.scheduler.StartCoroutine(Prepare());
            yield return WaitForSecondsCoro.Wait(PrepareTime);
            yield return level.scheduler.StartCoroutine(Apply());
        }

        protected virtual IEnumerator Prepare()
        {
            yield break;
        }
        
        protected virtual IEnumerator Apply()
        {
            // Server-only application of the captured item to the target.
            if (carrier.isServer) _lastSource.Apply((PlayerObject)CurrentTargetStatus.value.Target);
            yield break;
        }
    }

    public abstract class BaseThrowItemAbility : BaseContiniousItemAbility
    {
        public BaseThrowItemAbility(short id) : base(id) { }

        public virtual float MissileSpeed { get { return 12;} }
        public virtual bool       Explosion     { get { return false; } }
        public          override float PrepareTime   { get { return 0.25f; } }
        public virtual string     ActionName    { get { return "Throw"; } }
        public override float       range         { get { return 8;} }

        protected override IEnumerator Prepare()
        {
            carrier.specialActionStream.Send(ActionName);
            // The item's name selects the thrown prefab, sent from carrier to target.
            carrier.throwStream.Send(new ThrowInfo {prefab = _lastSource.item.name, explosion = Explosion, from = carrier, to = CurrentTargetStatus.value.Target});
            yield break;
        }

        protected override IEnumerator Apply()
        {
            // Flight time is distance over speed, e.g. 6 units at 12 gives 0.5 seconds, so
            // application happens about 0.75 seconds after processing starts.
            float duration = CurrentTargetStatus.value.Target.Distance(carrier) / MissileSpeed;

            yield return WaitForSecondsCoro.Wait(duration);

            if (carrier.isServer) _lastSource.Apply((PlayerObject)CurrentTargetStatus.value.Target);
        }
    }
}
