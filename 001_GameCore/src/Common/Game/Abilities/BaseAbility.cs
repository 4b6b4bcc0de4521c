/*
 * Runs one player ability on top of reactive cells. Activate binds it to a carrier and a child
 * CellsGraph, then builds one BaseAbilityTargetStatus per collected target. Per-ability cells are
 * built lazily: cooldown, permission, carrier state, activity and silence combine into
 * CanUseAbility. Each target status combines that with target validity, range and visibility into
 * CanTrigger. Trigger records the chosen target's status and starts Process, or RemoteProcess on a
 * remote carrier, on the level scheduler; both run ProcessInner under a cooldown that the
 * game-timer Tick counts down. Results leave through the public streams, and Dispose releases
 * every cache, stream, status and graph.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Multiplayer;
using GameCore.Tools;
using GameSimulation.Utils;
using ZergRush;

namespace GameCore.Common.Game.Abilities
{
    public abstract class BaseAbility : IDisposable
    {
        /// <summary>
        /// Target statuses use these: a target counts as reachable while its distance is at most 5,
        /// and a status graph takes part in updates only while the target is within 8.
        /// </summary>
        public const float REACHABLE_DISTANCE = 5;
        public const float IGNORING_DISTANCE = 8;
        /// <summary>
        /// Created in Activate as a child of the parent graph and set to null in Dispose. The cells
        /// built with MapInGraph or MergeInGraph belong to it, so those cells can only be built
        /// after Activate.
        /// </summary>
        public CellsGraph UpdateGraph { get; private set; }
        
        #region TargetsAndValidations
        /// <summary>
        /// Starts true and is ANDed into IsCarrierInValidState, so setting it to false makes the
        /// carrier count as invalid whatever its real state is.
        /// </summary>
        protected Cell<bool> _carrierValidationOverride = new Cell<bool>(true);

        #endregion

        /// <summary>
        /// These forward to carrier, so they can only be read between Activate and Dispose; Dispose
        /// sets carrier to null.
        /// </summary>
        public bool isLocal { get { return carrier.isLocal; } }
        public bool isServer { get { return carrier.isServer; } }
        public bool isRemote { get { return carrier.isRemote; } }
        public bool isBot { get { return carrier.IsBot; } }
        /// <summary>
        /// True only when the carrier is both local and server.
        /// </summary>
        public bool IsOfflineLocal { get { return isLocal && isServer; } }
        
        private ICell<bool> _canUseAbility;
        /// <summary>
        /// Built on first read from the virtual Check_CanUseAbility and cached, so an override only
        /// takes effect if it is in place before the first read.
        /// </summary>
        public ICell<bool> CanUseAbility
        {
            get
            {
                if(_canUseAbility == null) _canUseAbility = Check_CanUseAbility();
                return _canUseAbility;
            }
        }
        
        private ICell<bool> _useAllowedOrCurrent;
        /// <summary>
        /// True when this ability is the carrier's current ability or the carrier's abilities allow
        /// use.
        /// </summary>
        public ICell<bool> UseAllowedOrCurrent
        {
            get
            {
                if (_useAllowedOrCurrent == null) _useAllowedOrCurrent = Check_UseAllowedOrCurrent();
                return _useAllowedOrCurrent;
            }    
        }
        private ICell<bool> _isInCooldown;
        public ICell<bool> IsInCooldown
        {
            get
            {
                if (_isInCooldown == null) _isInCooldown = Check_IsInCooldown();
                return _isInCooldown;
            }
        }
        private ICell<bool> _isCarrierInValidState;
        public ICell<bool> IsCarrierInValidState
        {
            get
            {
                // The result of Check_IsCarrierInValidState is ANDed with
                // _carrierValidationOverride before being cached.
                return _isCarrierInValidState ?? (_isCarrierInValidState = Check_IsCarrierInValidState().MergeInGraph(UpdateGraph, _carrierValidationOverride, (prev, over) => prev && over));
            }
        }

        /// <summary>
        /// Check_IsActive returns a constant true unless overridden.
        /// </summary>
        public ICell<bool> IsActive
        {
            get
            {
                if (_isActive == null) _isActive = Check_IsActive();
                return _isActive;
            }
        }

        private ICell<bool> _isActive;

        #region abilityAvailability

        /// <summary>
        /// Written only by Trigger and exposed read-only through CurrentTargetStatus. Done,
        /// ForceDone and Process read its Target.
        /// </summary>
        private Cell<IAbilityTargetStatus> _currentTargetStatus = new Cell<IAbilityTargetStatus>();

        
        private ICell<IAbilityTargetStatus> _availableTarget;
        /// <summary>
        /// The cell holds the first status, in list order, whose CanTrigger is true, and null when
        /// none can trigger or the list is empty. For example, with statuses whose CanTrigger
        /// values are false, true, true, it yields the second one. The status list is passed in
        /// when this property is first read.
        /// </summary>
        public ICell<IAbilityTargetStatus> AvailableTargetStatus
        {
            get
            {
                return _availableTarget ?? (_availableTarget = CellReactiveApi.Merge<IAbilityTargetStatus, bool, IAbilityTargetStatus>(
                               (List<IAbilityTargetStatus> statuses) =>
                               {
                                   IAbilityTargetStatus availableStatus;
                                   // The loop reads each status's own CanTrigger.value rather than
                                   // the merged values, so list order alone sets the priority.
                                   for (int i = 0, count = statuses.Count; i < count; i++)
                                   {
                                       availableStatus = statuses[i];
                                       if (availableStatus.CanTrigger.value) return availableStatus;
                                   }

                                   return null;
                               },
                               status => status.CanTrigger,
                               GetAllTargetStatuses()));
            }
        }

        /// <summary>
        /// Filled in Activate in the order that GetTargets returns targets. That order decides
        /// which status AvailableTargetStatus prefers.
        /// </summary>
        protected List<IAbilityTargetStatus> _abilityTargetsStatuses = new List<IAbilityTargetStatus>();

        /// <summary>
        /// Returns the field itself, so changes made by a caller change the ability's own status
        /// list.
        /// </summary>
        public List<IAbilityTargetStatus> GetAllTargetStatuses()
        {
            return _abilityTargetsStatuses;
        }

        /// <summary>
        /// Linear search comparing Target with ==. Returns the first match, or null when the target
        /// has no status.
        /// </summary>
        public IAbilityTargetStatus GetAbilityTargetStatus(GameInstance target)
        {
            IAbilityTargetStatus ats = null;
            for (int i = 0, count = _abilityTargetsStatuses.Count; i < count; i++)
            {
                ats = _abilityTargetsStatuses[i];
                if (ats.Target == target) return ats;
            }

            return null;
        }
        #endregion

        #region events

        /// <summary>
        /// Trigger sends the target together with CurrentSource, which callers assign before
        /// triggering.
        /// </summary>
        public Stream<GameInstance, GameInstance> triggerStream = new Stream<GameInstance, GameInstance>();
        public Stream<GameInstance> doneStream = new Stream<GameInstance>();
        public Stream<GameInstance> cancelStream = new Stream<GameInstance>();

        
        /// <summary>
        /// Process sends this on a local client when a repeatable ability can go on, with the
        /// target and the cooldown time still left.
        /// </summary>
        public Stream<GameInstance, float> repeatableEndedPath = new Stream<GameInstance, float>();
        public Stream<GameInstance> startedWaitngForHitResult = new Stream<GameInstance>();
        public Stream<GameInstance> processEnded = new Stream<GameInstance>();

        public Stream<GameInstance> canceledByPlayer = new Stream<GameInstance>();
        public Stream<float> recoverStream = new Stream<float>();

        /// <summary>
        /// Filled by SetAllowedStates during Activate and passed to carrier.CheckState by
        /// CheckCarrier.
        /// </summary>
        protected List<PlayerState> carrierAllowedStates = new List<PlayerState>();
        #endregion

        #region changing

        /// <summary>
        /// Remaining cooldown time, in the units of the tick delta. Process sets it to prepare +
        /// cooldown, and Tick subtracts each delta without clamping, so after expiry it drops below
        /// zero.
        /// </summary>
        protected Cell<float> cooldownTime = new Cell<float>();

        /// <summary>
        /// Disposed both by Cancel and by Dispose, so any connection added here ends when the
        /// ability is cancelled.
        /// </summary>
        protected ConnectionCollector tails = new ConnectionCollector();

        #endregion

        /// <summary>
        /// Target statuses read this for their Progress cell. The default is a constant 0.
        /// </summary>
        protected virtual ICell<float> GetProgressCell(GameInstance target)
        {
            return StaticCell<float>.Intern(0);
        }

        /// <summary>
        /// A client that is neither server nor bot adds half the round trip to sendRate; a server
        /// or bot adds the full round trip. With rtt 100 and sendRate 20, that gives 70 and 120. An
        /// odd rtt such as 101 is truncated to 50 on a client.
        /// </summary>
        public uint PastTimeFunc(uint rtt, uint sendRate)
        {
            return (!isServer && !isBot ? (uint) (rtt / 2f) : rtt) + sendRate;
        }

        public Level level
        {
            get { return carrier.level; }
        }

        public GameInstance CurrentSource;

        public AbilityData ability;

        public PlayerObject carrier;

        /// <summary>
        /// Power divided by the configured cost, or 0 when the cost is 0 or less. A power of 30
        /// with a cost of 10 gives 3.
        /// </summary>
        public float duration
        {
            get { return PropertyCost > 0 ? PropertyPower / PropertyCost : 0; }
        }

        /// <summary>
        /// Default reach used by IsTargetWithinAvailableRange: a target is in range when its
        /// distance is at most this value.
        /// </summary>
        public virtual float range
        {
            get { return 0.5f; }
        }

        /// <summary>
        /// prepare and cooldown are added together to set cooldownTime and to normalise Cooldown.
        /// </summary>
        public virtual float prepare
        {
            get { return 0; }
        }

        public virtual float cooldown
        {
            get { return 0; }
        }

        public virtual bool isAuto
        {
            get { return false; }
        }

        /// <summary>
        /// When true, StatusObjectHasToBeShown can be true even while the target is invalid or the
        /// ability is inactive.
        /// </summary>
        public virtual bool showWhenDisabled
        {
            get { return false; }
        }

        public virtual string disabledText
        {
            get { return ""; }
        }

        /// <summary>
        /// Decides whether Process may send repeatableEndedPath and whether RemoteProcess loops.
        /// </summary>
        public virtual bool repeatable
        {
            get { return false; }
        }

        public virtual bool standingUsing
        {
            get { return true; }
        }

        public virtual bool remoteWalking
        {
            get { return false; }
        }

        public virtual bool canBeCanceledFromJoystick
        {
            get { return false; }
        }

        public virtual bool useTweenFillProgress
        {
            get { return false; }
        }

        public virtual bool needsStatusObject
        {
            get { return false; }
        }

        public virtual bool revertUIProgress
        {
            get { return false; }
        }

        public virtual bool needsSelfStatusObject
        {
            get { return false; }
        }

        public virtual bool willTurnOffInvisibility
        {
            get { return true; }
        }

        public virtual bool willTurnOffAncientMask
        {
            get { return true; }
        }

        /// <summary>
        /// Read by Process on a server, bot or offline-local run: when true it finishes with Done
        /// instead of processEnded.
        /// </summary>
        public virtual bool doneOnProcessEnded
        {
            get { return false; }
        }

        public virtual bool needReturnAfterTriggerAnotherAbility
        {
            get { return false; }
        }

        public virtual bool mayReturnAfterTriggerThisAbility
        {
            get { return false; }
        }

        public virtual PlayerActivity activity
        {
            get { return PlayerActivity.Idle; }
        }

        /// <summary>
        /// mainCoro runs Process or RemoteProcess, and innerCoro runs ProcessInner. ForceDone and
        /// Cancel stop inner first, then main.
        /// </summary>
        protected Coro mainCoro;
        protected Coro innerCoro;

        private ICell<float> _cooldown;

        /// <summary>
        /// Fraction of the cooldown that remains, rebuilt whenever cooldownTime changes. With
        /// prepare 1, cooldown 3 and cooldownTime 2, the value is 0.5. It is 0 when prepare +
        /// cooldown is not positive, and it turns negative once the time runs out, which is why
        /// IsInCooldown tests for &gt; 0.
        /// </summary>
        public ICell<float> Cooldown
        {
            get
            {
                return _cooldown ?? (_cooldown = cooldownTime.MapInGraph(UpdateGraph, val =>
                           {
                               float total = prepare + cooldown;
                               return total > 0 ? val / total : 0f;
                           }));
            }
        }

        public ICell<IAbilityTargetStatus> CurrentTargetStatus
        {
            get { return _currentTargetStatus; }
        }

        public BaseAbility(AbilityData data)
        {
            ability = data;
        }

        /// <summary>
        /// Leaves ability null.
        /// </summary>
        public BaseAbility()
        {
        }

        public bool Disposed { get; private set; }

        public virtual void ApplyHitResult(HitResultTypes hit)
        {
        }

        
        #region InitMainVariables

        private ICell<float> _power;

        /// <summary>
        /// The carrier's property cell is fetched on first read and cached, so Property is
        /// evaluated only once and a carrier must already be set.
        /// </summary>
        protected float PropertyPower
        {
            get
            {
                if (_power == null)
                {
                    _power = carrier.GetProperty(Property);
                }

                return _power.value;
            }
        }

        /// <summary>
        /// Looked up in the config on every read, keyed by the integer value of Property, and 0
        /// when the config has no entry for it.
        /// </summary>
        protected int PropertyCost
        {
            get
            {
                return Config.Inst.CharacterProperties.ContainsKey((int) Property)
                    ? Config.Inst.CharacterProperties[(int) Property].total
                    : 0;
            }
        }

        protected virtual CharacterPropertyEnum Property
        {
            get
            {
                return CharacterPropertyEnum.NoProperty;
            }
        }

        #endregion
        
        

        /// <summary>
        /// Called once from Activate. The default lets the ability run while the carrier is Normal
        /// or Wounded; overrides can add states or replace them.
        /// </summary>
        protected virtual void SetAllowedStates()
        {
            carrierAllowedStates.Add(PlayerState.Normal);
            carrierAllowedStates.Add(PlayerState.Wounded);
        }

        /// <summary>
        /// The order here matters. UpdateGraph must exist before the target statuses are made
        /// because they parent their graphs to it, and carrier must be set before GetTargets
        /// because the default CollectTargets returns it. The tick listener is registered inside a
        /// lock on GameTimer.sync and added to carrier.tails, not to this ability's tails, so it
        /// can outlive the ability; Tick guards against that.
        /// </summary>
        public virtual void Activate(PlayerObject carrier, CellsGraph parentGraph)
        {
            UpdateGraph = new CellsGraph(parentGraph);
            this.carrier = carrier;
            SetAllowedStates();
            
            lock (GameTimer.sync)
            {
                GameTimer.tickStream.Listen(Tick, Priority.Normal).AddTo(carrier.tails);
            }
            
            // GetTargets caches its list, so statuses exist only for the targets collected at this
            // point.
            foreach (var target in GetTargets())
            {
                _abilityTargetsStatuses.Add(CreateAbilityTargetStatus(target, UpdateGraph));
            }
        }

        protected virtual ICell<bool> Check_UseAllowedOrCurrent()
        {
            // Either flag is enough: the current ability stays usable even when AllowUseAbility is
            // false.
            return carrier.PlayerAbilities.CurrentAbility.MergeInGraph(UpdateGraph, carrier.PlayerAbilities.AllowUseAbility,
                (curAbility, allowUse) => curAbility == this || allowUse);
        }

        protected virtual ICell<bool> Check_IsInCooldown()
        {
            return Cooldown.MapInGraph(UpdateGraph, cd => cd > 0);
        }

        /// <summary>
        /// Usable only when every condition holds: not in cooldown, allowed or already current,
        /// carrier in a valid state, active, and not silent. Each step adds one more cell to
        /// UpdateGraph.
        /// </summary>
        protected virtual ICell<bool> Check_CanUseAbility()
        {
            return IsInCooldown
                .MergeInGraph(UpdateGraph, UseAllowedOrCurrent, (inCD, useAllowedOrCurrent) => !inCD && useAllowedOrCurrent)
                .MergeInGraph(UpdateGraph, IsCarrierInValidState, (prev, carrierInValidState) => prev && carrierInValidState)
                .MergeInGraph(UpdateGraph, IsActive, (prev, isActive) => prev && isActive)
                .MergeInGraph(UpdateGraph, IsSilent, (prev, silent) => prev && silent == false);
        }

        protected virtual ICell<bool> Check_IsCarrierInValidState()
        {
            // The state value st is not read in the lambda. Merging with carrier.state only makes
            // the cell recompute when the state changes, while CheckCarrier reads the state
            // itself. A pending stun also makes the carrier invalid.
            return carrier.state.MergeInGraph(UpdateGraph, carrier.expectingBeStunned,
                (st, willBeStunned) => (CheckCarrier() && !willBeStunned));
        }

        protected virtual ICell<bool> Check_IsActive()
        {
            return StaticCell<bool>.Intern(true);
        }

        /// <summary>
        /// The listener lives in carrier.tails, so it can keep firing after this ability is
        /// disposed or its carrier or level goes away; those cases are skipped here.
        /// </summary>
        private void Tick(float delta)
        {
            if (Disposed) return;
            if (carrier == null || carrier.Disposed || carrier.level == null || carrier.level.Disposing) return;
            cooldownTime.value -= delta;
        }

        /// <summary>
        /// Override to supply a subclass status. Activate passes the ability's UpdateGraph as
        /// parentGraph.
        /// </summary>
        protected virtual IAbilityTargetStatus CreateAbilityTargetStatus(GameInstance target, CellsGraph parentGraph = null)
        {
            return new BaseAbilityTargetStatus(this, target, parentGraph);
        }

        /// <summary>
        /// The current status changes only when the target differs; for a target without a status
        /// it becomes null. StartInner runs only on the first Trigger since the last ForceDone or
        /// Cancel. Then OnTriggered runs, and then the process coroutine starts.
        /// </summary>
        public void Trigger(GameInstance target)
        {
            if (CurrentTargetStatus.value == null || CurrentTargetStatus.value.Target != target)
            {
                _currentTargetStatus.value = GetAbilityTargetStatus(target);
            }

            triggerStream.Send(target, CurrentSource);
            if (!_isTriggeredFirst)
            {
                _isTriggeredFirst = true;
                StartInner();
            }

            OnTriggered(target);

            if (isRemote)
            {
                mainCoro = level.scheduler.StartCoroutine(RemoteProcess());
            }
            else
            {
                mainCoro = level.scheduler.StartCoroutine(Process());
            }
        }

        protected virtual void OnTriggered(GameInstance target)
        {
        }

        protected virtual void OnStopped(GameInstance target)
        {
        }

        /// <summary>
        /// Unlike Cancel, this reads CurrentTargetStatus.value.Target without a null check, so a
        /// status must be selected. It reports through Done and then clears the first-trigger flag
        /// so that the next Trigger calls StartInner again.
        /// </summary>
        public virtual void ForceDone()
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

            Done(CurrentTargetStatus.value.Target);
            _isTriggeredFirst = false;
        }
        
        /// <summary>
        /// Stops both coroutines, runs CancelInner and OnStopped, and then sends the current
        /// target, or null, on canceledByPlayer when byPlayer is true and on cancelStream
        /// otherwise. Disposing tails drops connections collected there, and clearing the flag
        /// makes the next Trigger call StartInner again.
        /// </summary>
        public void Cancel(bool byPlayer = false)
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

            CancelInner();

            OnStopped(CurrentTargetStatus.value != null ? CurrentTargetStatus.value.Target : null);
            if (byPlayer)
            {
                canceledByPlayer.Send(CurrentTargetStatus.value != null ? CurrentTargetStatus.value.Target : null);
            }
            else
            {
                cancelStream.Send(CurrentTargetStatus.value != null ? CurrentTargetStatus.value.Target : null);
            }

            tails.Dispose();
            _isTriggeredFirst = false;
        }

        #region public

        /// <summary>
        /// A constant false unless overridden; CanUseAbility requires it to be false.
        /// </summary>
        public virtual ICell<bool> IsSilent
        {
            get
            {
                return _isSilent ?? (_isSilent = StaticCell<bool>.Intern(false));
            }
        }
        protected ICell<bool> _isSilent;
        protected ICell<IAbilityTargetStatus> _activeTargetStatus;


        /// <summary>
        /// Recomputed only when the carrier's current ability changes. It reads that ability's
        /// CurrentTargetStatus.value at that moment without subscribing, so a later retarget of the
        /// same ability is not reflected. Map is not tied to UpdateGraph.
        /// </summary>
        public virtual ICell<IAbilityTargetStatus> ActiveTargetStatus
        {
            get
            {
                return _activeTargetStatus ?? (_activeTargetStatus = carrier.PlayerAbilities.CurrentAbility.Map(ability =>
                {
                    return ability == null ? null : ability.CurrentTargetStatus.value;
                }));
            }
        }

        /// <summary>
        /// The hooks run before the stream: OnDone, then OnStopped, and then doneStream with the
        /// current status's target.
        /// </summary>
        protected void Done(GameInstance target)
        {
            OnDone();
            OnStopped(_currentTargetStatus.value.Target);
            doneStream.Send(CurrentTargetStatus.value.Target);
        }

        protected virtual void CancelInner()
        {
        }

        public virtual bool CheckCarrier()
        {
            // True when the carrier's state check passes against the list filled by
            // SetAllowedStates.
            return carrier.CheckState(carrierAllowedStates);
        }

        /// <summary>
        /// возвращает уникальный список игровых объектов, в радиусе применимости способности по её типу
        /// для мгновенных способностей, также список будет содержать одиночку способности
        /// </summary>
        public List<GameInstance> GetTargets()
        {
            // CollectTargets runs once; every later call returns the same cached list.
            return _targets ?? (_targets = CollectTargets());
        }

        private List<GameInstance> _targets;

        /// <summary>
        /// собирает уникальный список игровых объектов, в радиусе применимости способности по её типу
        /// для мгновенных способностей, также список будет содержать одиночку способности
        /// </summary>
        protected virtual List<GameInstance> CollectTargets()
        {
            // The default target list holds only the carrier.
            return new List<GameInstance>() {carrier};
        }



        /// <summary>
        /// Set by the first Trigger and cleared by ForceDone and Cancel; it gates StartInner.
        /// </summary>
        bool _isTriggeredFirst;

        protected virtual void OnDone()
        {
        }

        protected virtual IEnumerator Process()
        {
            // The cooldown starts before ProcessInner runs, so CanUseAbility is already false
            // while the inner work is going on.
            cooldownTime.value = prepare + cooldown;
            innerCoro = level.scheduler.StartCoroutine(ProcessInner());
            yield return innerCoro;

            // Exactly one of three endings applies. A done target ends with Done. A local client
            // that is not offline-local and has a repeatable ability whose target, range, carrier
            // and activity are all still valid sends repeatableEndedPath. A server, bot or
            // offline-local run ends with Done or processEnded, depending on doneOnProcessEnded. A
            // local client that fits none of these sends nothing.
            if (CurrentTargetStatus.value.IsDone.value)
            {
                Done(CurrentTargetStatus.value.Target);
            }
            else if (isLocal && !IsOfflineLocal && repeatable && CurrentTargetStatus.value.IsTargetValid.value && CurrentTargetStatus.value.IsTargetWithinAvailableRange.value && IsCarrierInValidState.value && IsActive.value)
            {
                level.Logger.Log(() => $"Resend with cd = {cooldownTime.value}", LogSettings.Abilities, LogSettings.Max);
                repeatableEndedPath.Send(CurrentTargetStatus.value.Target, cooldownTime.value);
            }
            else if (isServer || isBot || IsOfflineLocal)
            {
                if (doneOnProcessEnded)
                {
                    Done(CurrentTargetStatus.value.Target);
                }
                else
                {
                    processEnded.Send(CurrentTargetStatus.value.Target);
                }
            }

            yield break;
        }

        /// <summary>
        /// Each pass either restarts the cooldown and runs ProcessInner when cooldownTime has
        /// reached zero or below, or waits one update. Passes continue while repeatable. A
        /// non-repeatable ability makes one pass, so if its cooldown is still positive on entry it
        /// only waits one update before sending processEnded.
        /// </summary>
        protected virtual IEnumerator RemoteProcess()
        {
            do
            {
                if (cooldownTime.value <= 0)
                {
                    cooldownTime.value = prepare + cooldown;
                    innerCoro = level.scheduler.StartCoroutine(ProcessInner());
                    yield return innerCoro;
                }
                else
                {
                    yield return WaitForNextUpdateCoro.Wait();
                }   
            } while (repeatable);

            processEnded.Send(CurrentTargetStatus.value.Target);
        }

        /// <summary>
        /// Hook called from Trigger on the first trigger only.
        /// </summary>
        protected virtual void StartInner()
        {
        }

        /// <summary>
        /// The work that runs under the cooldown; the default finishes at once.
        /// </summary>
        protected virtual IEnumerator ProcessInner()
        {
            yield break;
        }
        #endregion

        public override string ToString()
        {
            // Reports the runtime type name, so subclasses show their own name.
            return GetType().Name;
        }

        /// <summary>
        /// A second call returns at once. The cached cells and streams are released through
        /// DisposeSafe. The statuses are disposed with their list, and the graph is disposed after
        /// the cells built in it. carrier, ability and CurrentSource are cleared last, after which
        /// the carrier-forwarding properties can no longer be read.
        /// </summary>
        public virtual void Dispose()
        {
            if (Disposed) return;
            Disposed = true;

            _canUseAbility.DisposeSafe(ref _canUseAbility);
            _useAllowedOrCurrent.DisposeSafe(ref _useAllowedOrCurrent);
            _isCarrierInValidState.DisposeSafe(ref _isCarrierInValidState);
            _isInCooldown.DisposeSafe(ref _isInCooldown);
            _isActive.DisposeSafe(ref _isActive);

            _availableTarget.DisposeSafe(ref _availableTarget);
            _isSilent.DisposeSafe(ref _isSilent);
            _activeTargetStatus.DisposeSafe(ref _activeTargetStatus);
            _cooldown.DisposeSafe(ref _cooldown);
            cooldownTime.DisposeSafe(ref cooldownTime);
            _currentTargetStatus.DisposeSafe(ref _currentTargetStatus);
            
            _power.DisposeSafe(ref _power);

            triggerStream.DisposeSafe(ref triggerStream);
            doneStream.DisposeSafe(ref doneStream);
            cancelStream.DisposeSafe(ref cancelStream);

            repeatableEndedPath.DisposeSafe(ref repeatableEndedPath);
            startedWaitngForHitResult.DisposeSafe(ref startedWaitngForHitResult);
            processEnded.DisposeSafe(ref processEnded);

            canceledByPlayer.DisposeSafe(ref canceledByPlayer);
            recoverStream.DisposeSafe(ref recoverStream);

            carrierAllowedStates.ClearSafe(ref carrierAllowedStates);
            
            _abilityTargetsStatuses.ClearAndDisposeSafe(ref _abilityTargetsStatuses);

            _targets.ClearSafe(ref _targets);
            
            innerCoro = null;
            mainCoro = null;
            tails.Dispose();
            tails = null;

            if (UpdateGraph != null)
            {
                UpdateGraph.Dispose();
                UpdateGraph = null;
            }
            ability = null;
            CurrentSource = null;
            carrier = null;

            StaticCell<BaseAbility>.Remove(this);
        }

        /// <summary>
        /// Holds the cells for one target. Its own UpdateGraph is a child of the ability's graph
        /// and takes part in updates only while the target is within IGNORING_DISTANCE. Each cell
        /// is built on first read from a virtual Check_ method and then cached.
        /// </summary>
        public class BaseAbilityTargetStatus : IAbilityTargetStatus, IDisposable
        {
            public CellsGraph UpdateGraph;
            CellsGraph IAbilityTargetStatus.UpdateGraph => UpdateGraph;
            
            #region main

            public BaseAbility Ability { get; protected set; }
        
        
            public GameInstance Target { get; protected set; }

            #endregion

            #region target validation

            /// <summary>
            /// ORed into IsTargetValid, so setting it to true makes the target count as valid
            /// whatever Check_IsTargetValid says.
            /// </summary>
            public Cell<bool> TargetValidation
            {
                get { return _targetValidation; }
            }

            private Cell<bool> _targetValidation = new Cell<bool>();

            /// <summary>
            /// ORed into IsTargetWithinAvailableRange, so setting it to true counts the target as
            /// in range at any distance.
            /// </summary>
            public Cell<bool> AvailableDistanceValidation
            {
                get { return _availableDistanceValidation; }
            }

            private Cell<bool> _availableDistanceValidation = new Cell<bool>();

            #endregion

            private ICell<bool> _canTrigger;
            /// <summary>
            /// Can trigger when the ability is usable and the target is valid, within
            /// Ability.range, and not blocked by visibility.
            /// </summary>
            protected virtual ICell<bool> Check_CanTrigger()
            {
                return Ability.CanUseAbility
                    .MergeInGraph(UpdateGraph, IsTargetValid, (canUseAbility, targetvalid) => canUseAbility && targetvalid)
                    .MergeInGraph(UpdateGraph, IsTargetWithinAvailableRange, (prev, inAvailableRange) => prev && inAvailableRange)
                    .MergeInGraph(UpdateGraph, IsTargetVisiblilityValid, (prev, visible) => prev && visible);
            }
            

            private ICell<bool> _canComeAndTrigger;
            /// <summary>
            /// Same as CanTrigger, except that it uses the wider reachable distance and does not
            /// check visibility, so the carrier could walk up to the target first.
            /// </summary>
            protected virtual ICell<bool> Check_CanComeAndTrigger()
            {
                return Ability.CanUseAbility
                    .MergeInGraph(UpdateGraph, IsTargetValid, (canUseAbility, targetvalid) => canUseAbility && targetvalid)
                    .MergeInGraph(UpdateGraph, IsTargetWithinReachableRange, (prev, inReachableRange) => prev && inReachableRange);
            }

            private ICell<float> _distanceToTarget;
            protected virtual ICell<float> Check_DistanceToTarget()
            {
                // Recomputed whenever either the target or the carrier moves.
                return Target.Position.MergeInGraph(UpdateGraph, Ability.carrier.Position, (a, b) => a.Distance(b));
            }

            private ICell<bool> _isTargetWithinAvailableRange;
            protected virtual ICell<bool> Check_IsTargetWithinAvailableRange()
            {
                // Uses Ability.range; with the default of 0.5, a target 0.4 away is in range and
                // one 0.6 away is not.
                return DistanceToTarget.MapInGraph(UpdateGraph, dist => dist <= Ability.range);
            }

            private ICell<bool> _isTargetWithinReachableRange;
            protected virtual ICell<bool> Check_IsTargetWithinReachableRange()
            {
                return DistanceToTarget.MapInGraph(UpdateGraph, dist => dist <= REACHABLE_DISTANCE);
            }

            private ICell<float> _progress;
            protected virtual ICell<float> Check_Progress()
            {
                return Ability.GetProgressCell(Target);
            }


            private ICell<bool> _isTargetValid;
            /// <summary>
            /// Constant true unless overridden; TargetValidation can only add to this.
            /// </summary>
            protected virtual ICell<bool> Check_IsTargetValid()
            {
                return StaticCell<bool>.Intern(true);
            }

            private ICell<bool> _statusObjectHasToBeShown;
            protected virtual ICell<bool> Check_StatusObjectHasToBeShown()
            {
                // showWhenDisabled bypasses the valid-and-active check only. The object still
                // needs the target within reach, not done, visible, and the carrier in a valid
                // state.
                return IsTargetValid.MergeInGraph(UpdateGraph, Ability.IsActive,
                        (targetValid, active) => (targetValid && active) || Ability.showWhenDisabled)
                    .MergeInGraph(UpdateGraph, IsTargetWithinReachableRange, (prev, inReachableRange) => prev && inReachableRange)
                    .MergeInGraph(UpdateGraph, IsDone, (prev, done) => prev && done == false)
                    .MergeInGraph(UpdateGraph, IsTargetVisiblilityValid, (prev, visible) => prev && visible)
                    .MergeInGraph(UpdateGraph, Ability.IsCarrierInValidState, (prev, carrierValid) => prev && carrierValid);
            }

            private ICell<bool> _statusObjectHasToBeColored;
            protected virtual ICell<bool> Check_StatusObjectHasToBeColored()
            {
                return Ability.IsActive;
            }

            private ICell<bool> _statusObjectHasToShowText;
            protected virtual ICell<bool> Check_StatusObjectHasToShowText()
            {
                // Text shows only while the status object is shown, the carrier's ability state is
                // one of the five listed, and this status's ability is the carrier's current
                // ability.
                return StatusObjectHasToBeShown
                    .MergeInGraph(UpdateGraph, Ability.carrier.PlayerAbilities.CurrentAbilityState, (showObj, state) =>
                    {
                        return showObj &&
                               (state == PlayerAbilities.AbilityStates.ApplyingHitResult ||
                                state == PlayerAbilities.AbilityStates.Repeating ||
                                state == PlayerAbilities.AbilityStates.Using ||
                                state == PlayerAbilities.AbilityStates.WaitingForHitResult ||
                                state == PlayerAbilities.AbilityStates.WaitingForServerApproval);
                    }).MergeInGraph(UpdateGraph, Ability.carrier.PlayerAbilities.CurrentAbility, (prev, curAbility) => prev && curAbility == Ability);
            }

            private ICell<bool> _isDone;
            protected virtual ICell<bool> Check_IsDone()
            {
                // Constant false unless overridden; Process checks it to decide whether to call
                // Done.
                return StaticCell<bool>.Intern(false);
            }

            public ICell<bool> CanTrigger
            {
                get
                {
                    if (_canTrigger == null)
                    {
                        _canTrigger = Check_CanTrigger();
                    }

                    return _canTrigger;
                }
            }

            public ICell<bool> CanGetCloserAndTrigger
            {
                // The cached field is named _canComeAndTrigger.
                get
                {
                    if (_canComeAndTrigger == null) _canComeAndTrigger = Check_CanComeAndTrigger();
                    return _canComeAndTrigger;
                }
            }

            public ICell<float> DistanceToTarget
            {
                get
                {
                    if (_distanceToTarget == null)
                    {
                        _distanceToTarget = Check_DistanceToTarget();
                    }

                    return _distanceToTarget;
                }
            }

            public ICell<bool> IsTargetWithinAvailableRange
            {
                get
                {
                    return _isTargetWithinAvailableRange ?? (_isTargetWithinAvailableRange = Check_IsTargetWithinAvailableRange()
                               .MergeInGraph(UpdateGraph, AvailableDistanceValidation, (prev, over) => prev || over));
                }
            }

            public ICell<bool> IsTargetWithinReachableRange
            {
                get
                {
                    if (_isTargetWithinReachableRange == null) _isTargetWithinReachableRange = Check_IsTargetWithinReachableRange();
                    return _isTargetWithinReachableRange;
                }
            }

            public ICell<float> Progress
            {
                get
                {
                    if (_progress == null) _progress = Check_Progress();
                    return _progress;
                }
            }

            public ICell<bool> IsTargetValid
            {
                get
                {
                    return _isTargetValid ?? (_isTargetValid = Check_IsTargetValid()
                               .MergeInGraph(UpdateGraph, TargetValidation, (prev, over) => prev || over));
                }
            }

            public ICell<bool> StatusObjectHasToBeShown
            {
                get
                {
                    if (_statusObjectHasToBeShown == null) _statusObjectHasToBeShown = Check_StatusObjectHasToBeShown();
                    return _statusObjectHasToBeShown;
                }
            }

            public ICell<bool> StatusObjectHasToBeColored
            {
                get
                {
                    if (_statusObjectHasToBeColored == null) _statusObjectHasToBeColored = Check_StatusObjectHasToBeColored();
                    return _statusObjectHasToBeColored;
                }
            }

            public ICell<bool> StatusObjectHasToShowText
            {
                get
                {
                    if (_statusObjectHasToShowText == null) _statusObjectHasToShowText = Check_StatusObjectHasToShowText();
                    return _statusObjectHasToShowText;
                }
            }

            public ICell<bool> IsDone
            {
                get
                {
                    if (_isDone == null) _isDone = Check_IsDone();
                    return _isDone;
                }
            }
            
            protected ICell<bool> _isTargetVisiblilityValid;

            /// <summary>
            /// Targeting the carrier itself is always visible. Otherwise the target is visible
            /// while the AbilityBlock bit is clear in the level's visibility cell for that pair.
            /// Map is not tied to UpdateGraph.
            /// </summary>
            public virtual ICell<bool> IsTargetVisiblilityValid
            {
                get
                {
                    if (_isTargetVisiblilityValid == null)
                    {
                        _isTargetVisiblilityValid = Target != Ability.carrier ?
                            Ability.carrier.level.LevelVisibility.GetVisibilityCell(Ability.carrier, Target)
                                .Map(visibility => (visibility & VisibilityBlock.AbilityBlock) == 0) : StaticCell<bool>.Intern(true);
                    }

                    return _isTargetVisiblilityValid;
                }
            }

            /// <summary>
            /// The update condition reads DistanceToTarget, so the distance cell is built when the
            /// graph first evaluates it, which requires Ability.carrier to be set.
            /// </summary>
            public BaseAbilityTargetStatus(BaseAbility ability, GameInstance target, CellsGraph parentGraph)
            {
                Ability = ability;
                Target = target;
                UpdateGraph = new CellsGraph(parentGraph)
                {
                    ParticipateInUpdateCondition = () => DistanceToTarget.value <= IGNORING_DISTANCE
                };
            }

            public void Update()
            {
                // Updates only this target's graph, and only when the distance condition from the
                // constructor allows it.
                UpdateGraph.Update();
            }

            public override string ToString()
            {
                // Reading CanTrigger here builds the whole CanTrigger cell chain if it does not
                // exist yet.
                return CanTrigger.value ? "can trigger" : "cant trigger";
            }

            public bool Disposed { get; private set; }
            /// <summary>
            /// A second call returns at once. The derived cells are released before the override
            /// cells and the graph, and then Ability and Target are cleared.
            /// </summary>
            public virtual void Dispose()
            {
                if (Disposed) return;
                Disposed = true;

                _canTrigger.DisposeSafe(ref _canTrigger);
                _canComeAndTrigger.DisposeSafe(ref _canComeAndTrigger);
                _distanceToTarget.DisposeSafe(ref _distanceToTarget);
                _isTargetWithinAvailableRange.DisposeSafe(ref _isTargetWithinAvailableRange);
                _isTargetWithinReachableRange.DisposeSafe(ref _isTargetWithinReachableRange);
                _isTargetValid.DisposeSafe(ref _isTargetValid);
                _statusObjectHasToBeShown.DisposeSafe(ref _statusObjectHasToBeShown);
                _statusObjectHasToBeColored.DisposeSafe(ref _statusObjectHasToBeColored);
                _statusObjectHasToShowText.DisposeSafe(ref _statusObjectHasToShowText);
                _isDone.DisposeSafe(ref _isDone);
                _isTargetVisiblilityValid.DisposeSafe(ref _isTargetVisiblilityValid);
                _progress.DisposeSafe(ref _progress);
                
                _availableDistanceValidation.DisposeSafe(ref _availableDistanceValidation);
                _targetValidation.DisposeSafe(ref _targetValidation);
                
                UpdateGraph.DisposeSafe(ref UpdateGraph);

                Ability = null;
                Target = null;
            }
        }

    }
}
