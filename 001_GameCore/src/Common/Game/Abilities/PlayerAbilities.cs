/*
 * Tracks one player's abilities and moves a single "current ability" through states: moving to a
 * use point, waiting for server approval, using, waiting for a hit result, repeating. AddAbility
 * subscribes to each ability's streams, so its trigger, cancel, done and repeat events come back
 * into the OnAbility* handlers, which update shared reactive cells and resend on the public
 * streams. Server events enter through ApplyUseAbilityEvent, ApplyEndAbilityEvent,
 * ApplyHitResultEvent and ApplyValidationResult and write the same cells. The peer kind picks the
 * path: an online local client asks for approval first, while bots and offline local (server and
 * local at once) trigger abilities directly. Expected order: construct, Init to activate
 * abilities, Start to begin analysis, then Stop or Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using GameCore.Common.Game.Items;
using GameCore.Common.Game.Movement;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Multiplayer;
using GameCore.Tools;
using GameSimulation.Utils;

namespace GameCore.Common.Game.Abilities
{
	/// <summary>
	/// Enumeration yields click abilities and then auto abilities, and yields nothing once
	/// disposed; ForEachAbility walks them in the opposite order.
	/// </summary>
	public class PlayerAbilities : IEnumerable<BaseAbility>, IDisposable
	{
		/// <summary>
		/// Holds every concrete class deriving from BaseAbility in that type's assembly, filled
		/// once by the static constructor; despite the name the list is of ability types, not
		/// items.
		/// </summary>
		public static IEnumerable<Type> AllItemTypes
		{
			get { return _types; }
		}

		/// <summary>
		/// None means no current ability, as set by ClearCurrentAbility; Repeating is entered only
		/// while a repeatable ability's cooldown runs before it asks for approval again.
		/// </summary>
		public enum AbilityStates
		{
			None,
			MovingToUsePosition,
			WaitingForServerApproval,
			Using,
			WaitingForHitResult,
			ApplyingHitResult,
			Repeating
		}

		/// <summary>
		/// Seconds between UpdateGraph.Update calls in AnalizeAbilities, so the graph is refreshed
		/// five times a second.
		/// </summary>
		private const float ABILITIES_ANALIZE_PERIOD = 0.2f;
		/// <summary>
		/// Retries allowed after a failed validation: counter values 0, 1 and 2 each lead to a new
		/// approval request, and a failure at counter 3 gives up and sends AbilityFailedValidation.
		/// </summary>
		private const int MAX_RESENDS_ON_FAILED_VALIDATION = 3;
		/// <summary>
		/// Seconds a bot or remote player may keep walking toward the target in RemoteWalk before
		/// it is stopped.
		/// </summary>
		private const float REMOTE_WALKING_TO_TARGET_TIME = 3.0f;
		/// <summary>
		/// Fraction of the ability range at which RemoteWalk stops: with range 2 the walk ends once
		/// the distance to the target is 1.5 or less.
		/// </summary>
		private const float REMOTE_WALKING_TO_TARGET_RANGE_MOD = 0.75f;
		private static List<Type> _types = new List<Type>();

		/// <summary>
		/// Reset to 0 on a valid result, when the failed ability or target is null, and after the
		/// retries run out.
		/// </summary>
		protected int _resendsOnFailedValidation;
		protected Coro _analizeAbilitiesCoro;
		/// <summary>
		/// Coroutine from WaitForCooldownAndResendAbilityInput; ClearCurrentAbility stops it, and
		/// so does an interrupting ability, so an old repeat cannot ask for approval again.
		/// </summary>
		protected Coro _resendingRepeatableInput;
		/// <summary>
		/// Subscription to CanTrigger of the target status while the player walks to the use point;
		/// it is disposed on arrival, on a new move, on cancel and on clear, so at most one is
		/// alive.
		/// </summary>
		protected IDisposable _playerArrivedAtUseAbilityPointObserver;

		/// <summary>
		/// These three start as null and are built on first read by the matching properties through
		/// the overridable Check_* methods.
		/// </summary>
		protected ICell<bool> _allowMovement;
		protected ICell<bool> _allowUseAbility;
		protected ICell<PlayerActivity> _currentPlayerActivity;

		/// <summary>
		/// Arrival callback given to StartMovingToUsePosition; it is kept only while CanTrigger is
		/// still false and is cleared after it runs once.
		/// </summary>
		protected Action _onArrivedToUseAbilityPoint;

		/// <summary>
		/// Set to true just before an interrupted ability is canceled so another ability can take
		/// over.
		/// </summary>
		protected bool _dontClearPrevThisCancel;

		/// <summary>
		/// Runs once per type load and scans the whole assembly that declares BaseAbility.
		/// </summary>
		static PlayerAbilities()
		{
			Type baseAbilityType = typeof(BaseAbility);
			
			
			foreach (Type type in baseAbilityType.Assembly.GetTypes())
			{
				if (!type.IsClass)
					continue;

				if (type.IsAbstract || type.IsInterface)
					continue;
				
				// Walks up the base-type chain until it reaches BaseAbility or runs off the root
				// as null. For X : BaseHit : BaseAbility the walk stops at BaseAbility and X is
				// added; for an unrelated Foo it goes Foo, object, null and Foo is skipped. A
				// non-abstract BaseAbility itself would match with no steps.
				Type myType = type; 
				while (myType != null && myType != baseAbilityType)
				{
					myType = myType.BaseType;
				}
				if (myType != null)
					_types.Add(type);
			}
		} 

		/// <summary>
		/// Player is assigned first because the role checks below read Player.data. Role abilities
		/// from config come first, then the item ability set for the role, then logging listeners
		/// for every stream and cell.
		/// </summary>
		public PlayerAbilities(PlayerObject player, CharacterData data)
		{
			Player = player;
			UpdateGraph = new CellsGraph();

			// add role abilities
			foreach (var pair in Config.Inst.Abilities)
			{
				var abilityData = pair.Value;
				// Only config entries whose role equals the player's role become abilities; the
				// dictionary key is not used.
				if (abilityData.role == Player.data.role)
				{
					var ability = AbilityFactory.CreateAbility(abilityData);
					AddAbility(ability);
				}
			}

			// add item abilities
			if (Player.data.role == Role.Maniac)
			{
				ManiacItemAbilities maniacItemAbilities = new ManiacItemAbilities();
				
				foreach (var ability in maniacItemAbilities)
				{
					AddAbility(ability);
				}
			}
			else
			{
				SurvivorItemAbilities survivorItemAbilities = new SurvivorItemAbilities();

				foreach (var ability in survivorItemAbilities)
				{
					AddAbility(ability);
				}
			}

			// Chosen once from the peer kind at construction; every log listener below captures
			// this value.
			LogSettings logSettings = GetPeerTypeLogSettings();

			// Each message is passed to the logger as a delegate, so the string is built inside
			// the logger and not at the call site.
			StartMovingToUseAbilityPoint.Listen((ability, target) => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}StartMovingToUseAbilityPoint: {AbilityAndTargetToString(ability, target)}", logSettings, LogSettings.Abilities));
			ArrivedToUseAbilityPoint.Listen((ability, target) => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}ArrivedToUseAbilityPoint: {AbilityAndTargetToString(ability, target)}",  logSettings, LogSettings.Abilities));
			CancelMovingToUseAbilityPoint.Listen((ability, target) => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}CancelMovingToUseAbilityPoint: {AbilityAndTargetToString(ability, target)}", logSettings, LogSettings.Abilities));
			
			AbilityStartedWaitingForServerApproval.Listen((ability, target, source) =>player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}AbilityStartedWaitingForServerApproval: {AbilityAndTargetToString(ability, target)}, source \"{source}\"", logSettings, LogSettings.Abilities));
			AbilityStartedWaitingForHitResult.Listen((ability, target) => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}AbilityStartedWaitingForHitResult: {AbilityAndTargetToString(ability, target)}",  logSettings, LogSettings.Abilities));
			AbilityFailedValidation.Listen((ability, target) => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}AbilityFailedValidation: {AbilityAndTargetToString(ability, target)}",  logSettings, LogSettings.Abilities));
			
			AbilityTriggered.Listen((ability, target, source) => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}AbilityTriggered: {AbilityAndTargetToString(ability, target)}",  logSettings, LogSettings.Abilities));
			AbilityStartedRepeating.Listen((ability, target) => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}AbilityStartedRepeating: {AbilityAndTargetToString(ability, target)}",  logSettings, LogSettings.Abilities));
			AbilityTriggeredWhileRepeating.Listen((ability, target) => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}AbilityTriggeredWhileRepeating: {AbilityAndTargetToString(ability, target)}",  logSettings, LogSettings.Abilities));
			
			AbilityDone.Listen((ability, target) => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}AbilityDone: {AbilityAndTargetToString(ability, target)}",  logSettings, LogSettings.Abilities));
			AbilityProcessEnded.Listen((ability, target) => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}AbilityProcessEnded: {AbilityAndTargetToString(ability, target)}",  logSettings, LogSettings.Abilities));
			AbilityCanceledByPlayer.Listen((ability, target) => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}AbilityCanceledByPlayer: {AbilityAndTargetToString(ability, target)}",  logSettings, LogSettings.Abilities));
			
			// Cell update listeners log each change of the current ability fields and the derived
			// player activity.
			CurrentAbility.ListenUpdates(ability => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}Ability - {ability}",  logSettings, LogSettings.Abilities));
			CurrentAbilityTarget.ListenUpdates(target => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}Ability Target - {target}",  logSettings, LogSettings.Abilities));
			CurrentAbilitySource.ListenUpdates(source => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}Ability Source -{source}",  logSettings, LogSettings.Abilities));
			CurrentAbilityState.ListenUpdates(state => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}Ability State - {state}",  logSettings, LogSettings.Abilities));
			CurrentPlayerActivity.ListenUpdates(activity => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}Activity - {activity}", logSettings, LogSettings.Abilities));
			
			PreviousAbility.ListenUpdates(ability => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}Previous Ability - {ability}", logSettings, LogSettings.Abilities));
			PreviousAbilityTarget.ListenUpdates(target => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}Previous Ability Target - {target}", logSettings, LogSettings.Abilities));

			// The cancel request flag is logged with LogSettings.Max in addition to the ability
			// settings.
			_cancelWhenPossible.ListenUpdates(cancel => player.level.Logger.Log(() => $"{GetPlayerLogInfo(player)}Cancel When Possible: {cancel}", logSettings, LogSettings.Abilities, LogSettings.Max));
		}

		/// <summary>
		/// Leaves Player and UpdateGraph unset; Init fills Player only when it is still null.
		/// </summary>
		public PlayerAbilities()
		{
		}

	    /// <summary>
	    /// Read through Player on every access, so it needs Player to be set.
	    /// </summary>
	    protected RoutineScheduler _scheduler { get { return Player.level.scheduler; } }

		/// <summary>
		/// Activates every auto and then every click ability against Player and the shared
		/// UpdateGraph; abilities must already be added, normally by the constructor.
		/// </summary>
		public void Init(PlayerObject player)
		{
			if (Player == null)
				Player = player;

			foreach (var ability in _autoAbilies)
			{
				ability.Activate(Player, UpdateGraph);
			}
			foreach (var ability in _clickAbilities)
			{
				ability.Activate(Player, UpdateGraph);
			}
		}

		public PlayerObject Player { get; protected set; }

		/// <summary>
		/// Auto abilities and click abilities go into separate lists, and both also go into
		/// _allAbilities, which every lookup searches. The ability's own streams are then wired to
		/// this class's handlers; cancel, done, process-end, player-cancel and hit-wait run at
		/// Priority.Highest.
		/// </summary>
		public void AddAbility(BaseAbility ability)
		{
			// The lambdas below capture this local together with the loop's ability parameter, so
			// each subscription calls back into this instance for that ability.
			PlayerAbilities playerAbilitiesCache = this;

			if (ability.isAuto)
				_autoAbilies.Add(ability);
			else
				_clickAbilities.Add(ability);
			_allAbilities.Add(ability);

			ability.triggerStream.Listen((target, source) => playerAbilitiesCache.OnAbilityTriggered(ability, target, source));
			ability.cancelStream.Listen(target => playerAbilitiesCache.OnAbilityCanceled(ability, target), Priority.Highest);
			ability.doneStream.Listen(target => playerAbilitiesCache.OnAbilityDone(ability, target), Priority.Highest);
			ability.repeatableEndedPath.Listen((target, cd) => playerAbilitiesCache.OnRepeatableAbilityProccessingEnded(ability, target, cd));
			ability.processEnded.Listen(target => playerAbilitiesCache.OnAbilityProcessEnded(ability, target), Priority.Highest);
			ability.canceledByPlayer.Listen(OnAbilityCanceledByPlayer, Priority.Highest);
			// Only BaseHit abilities are subscribed for the wait-for-hit-result step.
			if (ability is BaseHit)
				ability.startedWaitngForHitResult.Listen(target => playerAbilitiesCache.OnAbilityStartWaitingForHitResult(ability as BaseHit, target), Priority.Highest);
		}

		private string GetPlayerLogInfo(PlayerObject player)
		{
			// Local is checked before server, so an offline local player is tagged [L]. IsBot
			// reads the owning Player, not the parameter.
			return (player.isLocal ? "[L] " : player.isServer ? "[S] " : IsBot ? "[B] "  : "[R] ") + "player-" + player.instanceId + ": ";
		}

		public static string AbilityAndTargetToString(BaseAbility ability, GameInstance target)
		{
			return "ability \"" + ability + "\", target \"" + target + "\"";
		}

		public LogSettings GetPeerTypeLogSettings()
		{
			// Server is checked before local here, so an offline local player gets Server settings
			// even though its log tag is [L].
			return IsServer ? LogSettings.Server : (IsLocal ? LogSettings.Local : (IsBot ? LogSettings.Bot : LogSettings.Remote));
		}

		/// <summary>
		/// True until the first OnAbilityTriggered on a non-remote peer sends AbilityTriggered;
		/// later triggers of the same run send AbilityTriggeredWhileRepeating, and
		/// ClearCurrentAbility sets it back to true.
		/// </summary>
		protected bool _firstTrigger = true;
		/// <summary>
		/// These cells describe the one ability in progress; only this class writes them, and
		/// outside code reads them through the ICell properties.
		/// </summary>
		protected Cell<BaseAbility> _currentAbility = new Cell<BaseAbility>();
		protected Cell<AbilityStates> _currentAbilityState = new Cell<AbilityStates>();
		protected Cell<GameInstance> _currentAbilityTarget = new Cell<GameInstance>();
		protected Cell<IAbilityTargetStatus> _currentAbilityTargetStatus = new Cell<IAbilityTargetStatus>();
		protected Cell<GameInstance> _currentAbilitySource = new Cell<GameInstance>();
		public ICell<BaseAbility> CurrentAbility { get { return _currentAbility; } }
		public ICell<GameInstance> CurrentAbilityTarget { get { return _currentAbilityTarget; } }
		public ICell<AbilityStates> CurrentAbilityState { get { return _currentAbilityState; } }
		public ICell<IAbilityTargetStatus> CurrentAbilityTargetStatus { get { return _currentAbilityTargetStatus; } }
		public ICell<GameInstance> CurrentAbilitySource { get { return _currentAbilitySource; } }

		/// <summary>
		/// Remembers an interrupted ability and its target when it needs to return and the new
		/// ability allows that; TryReturnToPreviousAbility consumes and clears them.
		/// </summary>
		protected Cell<BaseAbility> _previousAbility = new Cell<BaseAbility>();
		protected Cell<GameInstance> _previousAbilityTarget = new Cell<GameInstance>();
		public ICell<BaseAbility> PreviousAbility { get { return _previousAbility; } }
		public ICell<GameInstance> PreviousAbilityTarget { get { return _previousAbilityTarget; } }

		/// <summary>
		/// Passed to every ability on Activate and refreshed by AnalizeAbilities on local and bot
		/// peers.
		/// </summary>
		public CellsGraph UpdateGraph;
		public Point AbilityStartPoint;

		/// <summary>
		/// Holds both kinds in insertion order; the lookups below return the first match.
		/// </summary>
		protected List<BaseAbility> _allAbilities = new List<BaseAbility>();
		
		protected List<BaseAbility> _clickAbilities = new List<BaseAbility>();
		protected List<BaseAbility> _autoAbilies = new List<BaseAbility>();
		
		/// <summary>
		/// Cancel request set by TryCancelCurrentAbility; the repeat handler and the cooldown
		/// coroutine consume it, and ClearCurrentAbility resets it.
		/// </summary>
		protected Cell<bool> _cancelWhenPossible = new Cell<bool>();
		private ICell<Point> _currentAbilityTargetPoint;
		
		public ICell<Point> CurrentAbilityTargetPoint { get {
				// Built once on first read from target and state: Point.Empty when there is no
				// target, when the target is the player itself, or when the state is None or
				// MovingToUsePosition; otherwise the target's position.
				return _currentAbilityTargetPoint ?? (_currentAbilityTargetPoint = _currentAbilityTarget.Merge(_currentAbilityState, (target, state) =>
			    {
					if (target == null || target == Player || state == AbilityStates.MovingToUsePosition || state == AbilityStates.None)
					    return Point.Empty;

					return target.GetPosition();
				}));
			} }

		/// <summary>
		/// Walking phase: StartMovingToUseAbilityPoint is sent when the target is not yet in reach,
		/// and ArrivedToUseAbilityPoint when CanTrigger becomes true.
		/// </summary>
		public Stream<BaseAbility, GameInstance> 
			StartMovingToUseAbilityPoint = new Stream<BaseAbility, GameInstance>(),
			ArrivedToUseAbilityPoint = new Stream<BaseAbility, GameInstance>(),
			CancelMovingToUseAbilityPoint = new Stream<BaseAbility, GameInstance>();
		/// <summary>
		/// The third argument is the source object, such as a drop the ability uses, or null.
		/// </summary>
		public Stream<BaseAbility, GameInstance, GameInstance>
			AbilityStartedWaitingForServerApproval = new Stream<BaseAbility, GameInstance, GameInstance>();
		public Stream<BaseAbility, GameInstance> 
			AbilityStartedWaitingForHitResult = new Stream<BaseAbility, GameInstance>(),
			AbilityFailedValidation = new Stream<BaseAbility, GameInstance>(),
			AbilityStartedRepeating = new Stream<BaseAbility, GameInstance>(),
			AbilityCanceledByPlayer = new Stream<BaseAbility, GameInstance>();

		public Stream<BaseAbility, GameInstance, GameInstance>
		    AbilityTriggered = new Stream<BaseAbility, GameInstance, GameInstance>();
		public Stream<BaseAbility, GameInstance> 
			AbilityTriggeredWhileRepeating = new Stream<BaseAbility, GameInstance>();

		/// <summary>
		/// AbilityCanceled is sent by OnAbilityCanceled on non-remote peers and by
		/// CancelMovingToUsePosition on an online local player.
		/// </summary>
		public Stream<BaseAbility, GameInstance> 
			AbilityCanceled = new Stream<BaseAbility, GameInstance>(),
			AbilityDone = new Stream<BaseAbility, GameInstance>(),
			AbilityProcessEnded = new Stream<BaseAbility, GameInstance>();

		/// <summary>
		/// Returns the first ability of type TAbility in _allAbilities order; with active set it
		/// also needs a non-null CurrentTargetStatus. When nothing matches it returns null.
		/// </summary>
		public TAbility GetAbility<TAbility>(bool active = false) where TAbility : BaseAbility
		{
			foreach (BaseAbility ability in _allAbilities)
			{
				var typedAbility = ability as TAbility;
				if (typedAbility != null && (!active || typedAbility.CurrentTargetStatus.value != null))
					return typedAbility;
			}
			return default(TAbility);
		}

		/// <summary>
		/// Linear search on the id of the ability's config data; the first match wins, and null
		/// comes back when the id is not found.
		/// </summary>
		public BaseAbility GetAbilityById(int id)
		{
			for (int i = 0, cnt = _allAbilities.Count; i < cnt; i++)
			{
				BaseAbility ability = _allAbilities[i];
				if (ability.ability.id == id)
					return ability;
			}
			return null;
		}

		/// <summary>
		/// Matches on the item's cooldown group, not on the item itself, so every item of a group
		/// resolves to the same item ability.
		/// </summary>
		public BaseAbility GetAbilityByItem(BaseItem item)
		{
			foreach (BaseAbility ability in _allAbilities)
			{
				var itemAbility = ability as BaseItemAbility;
				if (itemAbility != null && itemAbility.ItemGroup == item.CooldownGroup)
					return ability;
			}
			return null;
		}

		/// <summary>
		/// Set to REMOTE_WALKING_TO_TARGET_TIME when a standing ability triggers and lowered by
		/// each tick in RemoteWalk.
		/// </summary>
		private float _remoteWalkingToTargetTimer;

		/// <summary>
		/// Subscription to GameTimer.tickStream that drives RemoteWalk; replaced on each new
		/// trigger and disposed when the walk stops.
		/// </summary>
		private IDisposable _remoteWalkDisp;

		public bool IsServer { get { return Player.isServer; } }
		public bool IsLocal { get { return Player.isLocal; } }
		public bool IsRemote { get { return Player.isRemote; } }
		public bool IsBot { get { return Player.IsBot; } }

		/// <summary>
		/// Server and local in one process; most branches treat this like a bot, triggering
		/// directly without asking for approval.
		/// </summary>
		public bool IsOfflineLocal { get { return IsServer && IsLocal; } }

		/// <summary>
		/// True between Start and Stop or Dispose; most entry points return at once when it is
		/// false.
		/// </summary>
		public bool IsRunning { get; protected set; }

		public ICell<bool> AllowMovement
		{
			get
			{
				if (_allowMovement==null)
					_allowMovement = Check_AllowMovement();
				return _allowMovement;
			}
		}

		public ICell<bool> AllowUseAbility
		{
			get
			{
				if (_allowUseAbility==null)
					_allowUseAbility = Check_AllowUseAbility();
				return _allowUseAbility;
			}
		}

		public ICell<PlayerActivity> CurrentPlayerActivity 
		{
			get
			{
				if (_currentPlayerActivity == null)
					_currentPlayerActivity = Check_CurrentPlayerActivity();
				return _currentPlayerActivity;
			}
		}

		private Action<float> remoteWalk
		{
			get
			{
				// Caches one delegate for RemoteWalk so each tick subscription uses the same
				// instance.
				return _remoteWalk ?? (_remoteWalk = RemoteWalk);
			}
		}

		private Action<float> _remoteWalk;

		/// <summary>
		/// Only local and bot peers run the analysis coroutine and react to auto abilities; remote
		/// and server peers just set IsRunning.
		/// </summary>
		public void Start()
		{
			IsRunning = true;
			if (IsLocal || IsBot)
			{
				_analizeAbilitiesCoro = _scheduler.StartCoroutine(AnalizeAbilities(ABILITIES_ANALIZE_PERIOD));

				for (int i = 0, cnt = _autoAbilies.Count; i < cnt; i++)
				{
					BaseAbility ability = _autoAbilies[i];
					// Reacts to each target status change of an auto ability, skipping null
					// statuses; the binding's lifetime is tied to Player.tails, so Stop does not
					// remove it.
					ability.AvailableTargetStatus.Bind(status =>
					{
						if (status == null)
						    return;
						OnAutoAbilityCanTrigger(ability, status);
					}).AddTo(Player.tails);
				}
			}
		}

		/// <summary>
		/// The source is the drop object behind an item ability's current item source, and the item
		/// is found only when that source is a DropObject.
		/// </summary>
		private void OnAutoAbilityCanTrigger(BaseAbility ability, IAbilityTargetStatus status)
		{
			GameInstance source = null;
			BaseItem item = null;

			var itemAbility = ability as BaseItemAbility;
			if (itemAbility != null)
			{
				source = itemAbility.ItemSource.value != null ? itemAbility.ItemSource.value.DropObject : null;
			}
			item = (source as DropObject)?.Item;

			// The online local path passes ability.CurrentSource, not the source computed above;
			// the computed source only serves to find the item to trigger on bot and offline
			// peers.
			if (IsLocal && !IsOfflineLocal)
			{
				StartAbilityImmediately(ability, status.Target, ability.CurrentSource);
			}
			else if (IsBot || IsOfflineLocal)
			{
				ability.Trigger(status.Target);
				if (item != null)
				{
					item.Trigger();
				}
			}
		}

		/// <summary>
		/// Stops both coroutines and cancels the current ability without the player flag; a null
		/// coroutine is passed to the scheduler when none was started.
		/// </summary>
		public void Stop()
		{
			IsRunning = false;
			_scheduler.StopCoroutine(_analizeAbilitiesCoro);
			_scheduler.StopCoroutine(_resendingRepeatableInput);
			if (CurrentAbility.value != null)
				CurrentAbility.value.Cancel(false);
		}

		/// <summary>
		/// The receipt is logged only when both ids resolve. Remote peers replay the use, local
		/// peers treat it as the server's reply, and a peer that is neither does nothing.
		/// </summary>
		public void ApplyUseAbilityEvent(UseAbilityEvent ev)
		{
			var myAbility = GetAbilityById(ev.abilityId.value);
			var myTarget = Player.level.GetTarget(ev.targetId.value);

			if (myAbility != null && myTarget != null)
				Player.level.Logger.Log(()=> "Receive UseAbilityEvent: carrier \"" + Player + "\", " + AbilityAndTargetToString(myAbility, myTarget),  GetPeerTypeLogSettings(), LogSettings.Abilities, LogSettings.Events);

			if (IsRemote)
				ApplyUseAbilityEventRemote(ev);
			else if (IsLocal)
				ApplyUseAbilityEventLocal(ev);
		}

		/// <summary>
		/// An event for the ability that is already current is ignored, so a repeated use event
		/// does not trigger it twice. Otherwise the cells are set to Using and the ability is
		/// triggered on the resolved target.
		/// </summary>
		private void ApplyUseAbilityEventRemote(UseAbilityEvent ev)
		{
			if (CurrentAbility.value != null && CurrentAbility.value.ability.id == ev.abilityId.value)
				return;

			var ability = GetAbilityById(ev.abilityId.value);
			var target = Player.level.GetTarget(ev.targetId.value);

			_currentAbility.value = ability;
			_currentAbilityTarget.value = target;
			_currentAbilityState.value = AbilityStates.Using;
			GameInstance source = null;

			// A source id of 0 means no source; any other id is resolved as a drop whose entity
			// becomes the item ability's item source.
			if(ev.sourceId.value != 0)
			{
				source = Player.level.GetDrop(ev.sourceId.value);
				_currentAbility.value.CurrentSource = source;
				((BaseItemAbility) _currentAbility.value).ItemSource.value =
					((DropObject) source).entity.value;
			}

			_currentAbility.value.Trigger(_currentAbilityTarget.value);
		}

		/// <summary>
		/// A reconnect value of 0 means a normal approval and is handled as a valid validation
		/// result, which triggers the pending ability.
		/// </summary>
		private void ApplyUseAbilityEventLocal(UseAbilityEvent ev)
		{
			if (ev.reconnect.value == 0)
			{
				ApplyValidationResult(true);
				return;
			}

			// The state is set before Trigger so OnAbilityTriggered does not treat this as an
			// interruption, and the ability is set too because that handler leaves the cells alone
			// on an online local peer.
			_currentAbilityState.value = AbilityStates.WaitingForServerApproval;
			
			_currentAbility.value = GetAbilityById(ev.abilityId.value);
			_currentAbilityTarget.value = Player.level.GetTarget(ev.targetId.value);

			// на реконнекте - запускаем проверку
			_currentAbility.value.Trigger(this._currentAbilityTarget.value);
			// Copied after Trigger so the cell holds the status the ability has after triggering.
			_currentAbilityTargetStatus.value = _currentAbility.value.CurrentTargetStatus.value;
		}


		public void ApplyEndAbilityEvent(EndAbilityEvent ev)
		{
			if (IsRemote)
				ApplyEndAbilityEventRemote(ev);
			else if (IsLocal)
				ApplyEndAbilityEventLocal(ev);
		}

		/// <summary>
		/// Finishes or cancels the replayed ability, then clears the current fields in every case,
		/// also when no ability was current.
		/// </summary>
		private void ApplyEndAbilityEventRemote(EndAbilityEvent ev)
		{
			if (_currentAbility.value != null)
			{
				if (ev.isDone.value)
					_currentAbility.value.ForceDone();
				else
					_currentAbility.value.Cancel(false);
			}

			ClearCurrentAbility();
		}

		/// <summary>
		/// Ignored while approval is pending, when no ability is current, for a finished BaseHit
		/// (hits end through ApplyHitResultEvent), for an id of 0, and when the id names a
		/// different ability than the current one.
		/// </summary>
		private void ApplyEndAbilityEventLocal(EndAbilityEvent ev)
		{
			if (_currentAbilityState.value == AbilityStates.WaitingForServerApproval)
				return;
			if (_currentAbility.value == null)
				return;
			if (_currentAbility.value is BaseHit && ev.isDone.value)
				return;

			if (ev.abilityId.value == 0) return;
			var ab = GetAbilityById(ev.abilityId.value);
			var target = Player.level.GetTarget(ev.targetId.value);

			if (ab == null || ab != _currentAbility.value) return;
			if (ev.isDone.value)
				_currentAbility.value.ForceDone();
			else
				_currentAbility.value.Cancel(false);
		}

		/// <summary>
		/// Server peers skip this event. With no current ability the fields are just cleared;
		/// otherwise the state becomes ApplyingHitResult and the result type goes to the ability.
		/// </summary>
		public void ApplyHitResultEvent(HitResultEvent ev)
		{
			if (IsServer)
				return;

			var ability = GetAbilityById(ev.abilityId.value);
			var target = Player.level.GetTarget(ev.targetId.value);
			Player.level.Logger.Log(() => "Receive HitResultEvent, " + ev.hitResult.value + ": carrier \"" + Player + "\", " + AbilityAndTargetToString(ability, target),  GetPeerTypeLogSettings(), LogSettings.Abilities, LogSettings.Events);

			if (_currentAbility.value == null)
			{
				ClearCurrentAbility();
				return;
			}

			_currentAbilityState.value = AbilityStates.ApplyingHitResult;
			_currentAbility.value.ApplyHitResult(ev.HitResultType);
		}

		public void ForEachAbility(Action<BaseAbility> action)
		{
			foreach (BaseAbility ability in _autoAbilies)
			{
				action(ability);
			}

			foreach (BaseAbility ability in _clickAbilities)
			{
				action(ability);
			}
		}

		/// <summary>
		/// Ignored when not running. A valid result resets the retry counter, copies the pending
		/// source into the ability and triggers it on the pending target; an invalid one goes to
		/// the retry logic.
		/// </summary>
		public void ApplyValidationResult(bool valid)
		{
			if (!IsRunning)
				return;

			Player.level.Logger.Log(()=> "Invoke ApplyValidationResult, " + (valid ? "valid" : "invalid") + ": carrier \"" + Player + "\", " + AbilityAndTargetToString(_currentAbility.value, _currentAbilityTarget.value),  GetPeerTypeLogSettings(), LogSettings.Abilities, LogSettings.Methods);

			if (valid)
			{
				_resendsOnFailedValidation = 0;
				if (_currentAbility.value == null)
					return;
				_currentAbility.value.CurrentSource = _currentAbilitySource.value;
				_currentAbility.value.Trigger(_currentAbilityTarget.value);
			}
			else
			{
				OnAbilityFailedValidation(_currentAbility.value, _currentAbilityTarget.value, _currentAbilitySource.value);
			}
		}

		/// <summary>
		/// Bots and offline local trigger at once and fire the source drop's item. Only an online
		/// local player goes on, and it only records a request for approval.
		/// </summary>
		public void StartAbilityImmediately(BaseAbility ability, GameInstance target, GameInstance source)
		{
			if (!IsRunning)
				return;

			if (IsBot || IsOfflineLocal)
			{
				ability.CurrentSource = source;
				ability.Trigger(target);

				var item = (source as DropObject)?.Item;
				if (item != null)
				{
					item.Trigger();
				}
			}


			// Remote and server peers, and offline local which has already triggered above, stop
			// here.
			if (!IsLocal || IsOfflineLocal)
				return;

			// A new request may replace the current ability only while it is still moving to its
			// use point, or while a progress ability is in Using; waiting, hit and repeating
			// states block it.
			if (_currentAbility.value != null)
			{
				if (_currentAbility.value is BaseProgressAbility)
				{
					if (_currentAbilityState.value != AbilityStates.MovingToUsePosition && _currentAbilityState.value != AbilityStates.Using)
						return;
				}
				else
				{
					if (_currentAbilityState.value != AbilityStates.MovingToUsePosition)
						return;
				}
			}

			// The same ability, target and source as already current counts as a duplicate and is
			// dropped.
			if (_currentAbility.value == ability && _currentAbilityTarget.value == target && _currentAbilitySource.value == source)
				return;

			Player.level.Logger.Log(()=> "Invoke StartAbilityImmediately: carrier \"" + Player + "\", " + AbilityAndTargetToString(ability, target) + ", source \"" + source + "\"",  GetPeerTypeLogSettings(), LogSettings.Abilities, LogSettings.Methods);

			ability.CurrentSource = source;
			// The source is kept both on the ability and in the pending cell, so
			// ApplyValidationResult can restore it after approval.
			_currentAbilitySource.value = source;

			OnAbilityStartsWaitingForServerApproval(ability, target, source);
		}

		/// <summary>
		/// Runs only on running local or bot peers. A different current ability blocks it unless
		/// that one is itself only moving. The new ability becomes current in MovingToUsePosition,
		/// then it either arrives at once or waits for CanTrigger.
		/// </summary>
		public void StartMovingToUsePosition(BaseAbility ability, GameInstance target, Action onArrive)
		{
			if (!IsLocal && !IsBot)
				return;
			if (!IsRunning)
				return;
			if (_currentAbility.value != null && _currentAbility.value != ability && _currentAbilityState.value != AbilityStates.MovingToUsePosition)
				return;

			Player.level.Logger.Log(()=> "Invoke StartMovingToUsePosition: carrier \"" + Player + "\", " + AbilityAndTargetToString(ability, target),  GetPeerTypeLogSettings(), LogSettings.Abilities, LogSettings.Methods);

			_currentAbilityTarget.value = target;
			_currentAbilityTargetStatus.value = ability.GetAbilityTargetStatus(target);
			_currentAbility.value = ability;
			
			_currentAbilityState.value = AbilityStates.MovingToUsePosition;

			// Drops the observer of an earlier move so only the latest move can report arrival.
			if (_playerArrivedAtUseAbilityPointObserver != null)
			{
				_playerArrivedAtUseAbilityPointObserver.Dispose();
				_playerArrivedAtUseAbilityPointObserver = null;
			}

			// Already in reach: the callback runs, arrival is sent, then an online local player
			// asks for approval while a bot or offline local triggers directly.
			if (_currentAbilityTargetStatus.value.CanTrigger.value)
			{
				onArrive?.Invoke();
				ArrivedToUseAbilityPoint.Send(_currentAbility.value, _currentAbilityTarget.value);

				if (IsLocal && !IsOfflineLocal)
					OnAbilityStartsWaitingForServerApproval(_currentAbility.value, _currentAbilityTarget.value);
				else if (IsBot || IsOfflineLocal)
					CurrentAbility.value.Trigger(CurrentAbilityTarget.value);
			}
			else
			{
				// Not in reach yet: the callback is stored and CanTrigger updates are watched
				// until it turns true.
				_onArrivedToUseAbilityPoint = onArrive;
				_playerArrivedAtUseAbilityPointObserver = _currentAbilityTargetStatus.value.CanTrigger.ListenUpdates(OnCanTriggerWhileMovingToUsePoint);
				StartMovingToUseAbilityPoint.Send(ability, target);
			}
		}

		/// <summary>
		/// Does not check the state, so it clears whatever ability is current; AbilityCanceled is
		/// sent only by an online local player.
		/// </summary>
		public void CancelMovingToUsePosition()
		{
			if (!IsLocal && !IsBot)
				return;
			if (!IsRunning)
				return;

			Player.level.Logger.Log(()=> "Invoke CancelMovingToUsePosition: carrier \"" + Player + "\", " + AbilityAndTargetToString(_currentAbility.value, _currentAbilityTarget.value),   GetPeerTypeLogSettings(), LogSettings.Abilities, LogSettings.Methods);

			if (IsLocal && !IsOfflineLocal)
				AbilityCanceled.Send(_currentAbility.value, _currentAbilityTarget.value);

			if (_playerArrivedAtUseAbilityPointObserver != null)
			{
				_playerArrivedAtUseAbilityPointObserver.Dispose();
				_playerArrivedAtUseAbilityPointObserver = null;
			}
			ClearCurrentAbility();
		}

		/// <summary>
		/// The flag is set only once per run. A progress ability in Using or MovingToUsePosition is
		/// canceled at once; any other ability is left to the repeat handler or the cooldown
		/// coroutine, which read the flag later.
		/// </summary>
		public void TryCancelCurrentAbility()
		{
			if (_currentAbility.value == null)
				return;

			Player.level.Logger.Log(()=> "Invoke TryCancelCurrentAbility: carrier \"" + Player + "\", " + AbilityAndTargetToString(_currentAbility.value, _currentAbilityTarget.value),  GetPeerTypeLogSettings(), LogSettings.Abilities, LogSettings.Methods);

			if (!_cancelWhenPossible.value)
			{
				_cancelWhenPossible.value = true;

				if (_currentAbility.value is BaseProgressAbility && (_currentAbilityState.value == AbilityStates.Using || _currentAbilityState.value == AbilityStates.MovingToUsePosition))
					_currentAbility.value.Cancel(true);
			}
		}

		/// <summary>
		/// Same as TryCancelCurrentAbility, but only for abilities marked as cancelable from the
		/// joystick.
		/// </summary>
		public void TryCancelCurrentAbilityFromJoystick()
		{
			if (_currentAbility.value == null || !_currentAbility.value.canBeCanceledFromJoystick)
				return;

			Player.level.Logger.Log(()=> "Invoke TryCancelCurrentAbilityFromJoystick: carrier \"" + Player + "\", " + AbilityAndTargetToString(_currentAbility.value, _currentAbilityTarget.value),  GetPeerTypeLogSettings(), LogSettings.Abilities, LogSettings.Methods);

			if (!_cancelWhenPossible.value)
			{
				_cancelWhenPossible.value = true;

				if (_currentAbility.value is BaseProgressAbility && (_currentAbilityState.value == AbilityStates.Using || _currentAbilityState.value == AbilityStates.MovingToUsePosition))
					_currentAbility.value.Cancel(true);
			}
		}
		
		/// <summary>
		/// Loops until the scheduler stops the coroutine, which Stop does; Dispose only drops the
		/// reference.
		/// </summary>
		private IEnumerator AnalizeAbilities(float checkPeriod)
		{
			while (true)
			{
				UpdateGraph.Update();

				yield return WaitForSecondsCoro.Wait(checkPeriod);
			}
		}

		/// <summary>
		/// The player cancel is announced only when there is a target and the peer is not offline
		/// local; the fields are cleared in both cases.
		/// </summary>
		private void OnAbilityCanceledByPlayer(GameInstance target)
		{
			if (target == null || IsOfflineLocal)
			{
				ClearCurrentAbility();
			}
			else
			{
				AbilityCanceledByPlayer.Send(CurrentAbility.value, target);

				ClearCurrentAbility();
			}
		}

		/// <summary>
		/// Resets every current field, the cancel flag, the first-trigger flag, the repeat
		/// coroutine and the arrival observer; the previous-ability cells are kept. The ability
		/// cell is cleared last, so its listeners see the other fields already empty.
		/// </summary>
		private void ClearCurrentAbility()
		{
			Player.level.Logger.Log(() => "Invoke ClearCurrentAbility: carrier \"" + Player + "\", " + AbilityAndTargetToString(_currentAbility.value, _currentAbilityTarget.value), GetPeerTypeLogSettings(), LogSettings.Abilities, LogSettings.Methods);

			_currentAbilityTarget.value = null;
			_currentAbilityState.value = AbilityStates.None;
			_currentAbilityTargetStatus.value = null;
			_currentAbilitySource.value = null;

			_firstTrigger = true;
			_cancelWhenPossible.value = false;

			if (_resendingRepeatableInput != null)
			{
				_scheduler.StopCoroutine(_resendingRepeatableInput);
				_resendingRepeatableInput = null;
			}

			if (_playerArrivedAtUseAbilityPointObserver != null)
			{
				_playerArrivedAtUseAbilityPointObserver.Dispose();
				_playerArrivedAtUseAbilityPointObserver = null;
			}

			_onArrivedToUseAbilityPoint = null;
			_currentAbility.value = null;
		}

		/// <summary>
		/// False updates are ignored. The first true update disposes the observer before anything
		/// else, so arrival is handled once.
		/// </summary>
		private void OnCanTriggerWhileMovingToUsePoint(bool canTrigger)
		{
			Player.level.Logger.Log(()=> "Invoke OnCanTriggerWhileMovingToUsePoint, " + (canTrigger ? "can" : "cant") + ": carrier \"" + Player + "\", " + AbilityAndTargetToString(_currentAbility.value, _currentAbilityTarget.value), GetPeerTypeLogSettings(), LogSettings.Abilities, LogSettings.Methods);

			if (canTrigger)
			{
				if (_playerArrivedAtUseAbilityPointObserver != null)
				{
					_playerArrivedAtUseAbilityPointObserver.Dispose();
					_playerArrivedAtUseAbilityPointObserver = null;
				}
				_onArrivedToUseAbilityPoint?.Invoke();
				_onArrivedToUseAbilityPoint = null;
				ArrivedToUseAbilityPoint.Send(_currentAbility.value, _currentAbilityTarget.value);

				if (IsLocal && !IsOfflineLocal)
					OnAbilityStartsWaitingForServerApproval(_currentAbility.value, _currentAbilityTarget.value);
				else if (IsBot || IsOfflineLocal)
					CurrentAbility.value.Trigger(CurrentAbilityTarget.value);
			}
		}

		/// <summary>
		/// If the current ability can be interrupted (moving, repeating, or a progress ability in
		/// Using), has a target status, and differs in ability or target, it is canceled first. The
		/// new ability then becomes current in WaitingForServerApproval and the approval stream is
		/// sent.
		/// </summary>
		private void OnAbilityStartsWaitingForServerApproval(BaseAbility ability, GameInstance target, GameInstance source = null)
		{
			if (!IsRunning)
				return;

			if (_currentAbility.value != null &&
			    (_currentAbilityState.value == AbilityStates.MovingToUsePosition ||
			     _currentAbilityState.value == AbilityStates.Repeating || 
			     (_currentAbility.value is BaseProgressAbility && _currentAbilityState.value == AbilityStates.Using)))
			{
				if (_currentAbility.value.CurrentTargetStatus.value != null &&
				    (_currentAbility.value != ability || _currentAbilityTarget.value != target))
				{
					_cancelWhenPossible.value = false;
					if (_resendingRepeatableInput != null)
					{
						_scheduler.StopCoroutine(_resendingRepeatableInput);
						_resendingRepeatableInput = null;
					}

					// The interrupted ability is remembered only when it needs to return and the
					// new one allows a return; otherwise any remembered ability is dropped.
					if (_currentAbility.value.needReturnAfterTriggerAnotherAbility && ability.mayReturnAfterTriggerThisAbility)
					{
						_previousAbility.value = _currentAbility.value;
						_previousAbilityTarget.value = _currentAbilityTarget.value;
					}
					else
					{
						_previousAbility.value = null;
						_previousAbilityTarget.value = null;
					}

					_dontClearPrevThisCancel = true;
					_currentAbility.value.Cancel(true);
				}
			}

			// These cells are written after the cancel, so they end up holding the new ability
			// whatever the cancel handlers cleared.
			_currentAbility.value = ability;
			_currentAbilityTarget.value = target;
			_currentAbilityTargetStatus.value = ability.GetAbilityTargetStatus(target);
			_currentAbilityState.value = AbilityStates.WaitingForServerApproval;
			_currentAbilitySource.value = source;

			AbilityStartedWaitingForServerApproval.Send(_currentAbility.value, _currentAbilityTarget.value, _currentAbilitySource.value);
		}

		/// <summary>
		/// Retries a remembered ability if it can trigger on its target now and no invisibility
		/// blocks it, then forgets it in every case.
		/// </summary>
		private void TryReturnToPreviousAbility()
		{
			if (_previousAbility.value == null)
				return;

			// Blocks the return only when the player is or expects to be invisible and the
			// previous ability would turn invisibility off; e.g. invisible with
			// willTurnOffInvisibility gives false, while not invisible gives true.
			bool okInvisibility = !(Player.PlayerProperties.invisibility.value || Player.PlayerProperties.expectingInvisibility) || !_previousAbility.value.willTurnOffInvisibility;

			var canTrigger = _previousAbility.value.GetAbilityTargetStatus(_previousAbilityTarget.value).CanTrigger.value;

			if(okInvisibility && canTrigger)
			{
				if (IsLocal && !IsOfflineLocal)
					OnAbilityStartsWaitingForServerApproval(_previousAbility.value, _previousAbilityTarget.value);
				else if (IsBot || IsOfflineLocal)
					_previousAbility.value.Trigger(_previousAbilityTarget.value);
			}

			_previousAbility.value = null;
			_previousAbilityTarget.value = null;
		}

		/// <summary>
		/// With a null ability or target the counter resets and the fields clear. Otherwise counter
		/// values 0, 1 and 2 clear and request approval again with the same ability, target and
		/// source, raising the counter to 3 at most; at 3 it gives up.
		/// </summary>
		private void OnAbilityFailedValidation(BaseAbility ability, GameInstance target, GameInstance source = null)
		{
			if (!IsRunning)
				return;

			if (ability == null || target == null)
			{
				_resendsOnFailedValidation = 0;

				ClearCurrentAbility();

				return;
			}

			Player.level.Logger.Log(() => "Invoke OnAbilityFailedValidation: carrier \"" + Player + "\", " + AbilityAndTargetToString(ability, target), GetPeerTypeLogSettings(), LogSettings.Abilities, LogSettings.Methods);

			if (_resendsOnFailedValidation < MAX_RESENDS_ON_FAILED_VALIDATION)
			{
				ClearCurrentAbility();
				
				_resendsOnFailedValidation++;
				OnAbilityStartsWaitingForServerApproval(ability, target, source);
			}
			else
			{
				_resendsOnFailedValidation = 0;

				// Sent before clearing; the cells hold the failed ability and target because the
				// last retry put them back.
				AbilityFailedValidation.Send(_currentAbility.value, _currentAbilityTarget.value);

				ClearCurrentAbility();
				TryReturnToPreviousAbility();
			}
		}

		/// <summary>
		/// Runs every tick. The walk stops when there is no ability, the ability does not walk
		/// remotely, there is no target, the target is within 0.75 of the range, or the timer has
		/// run out; stopping disposes the tick subscription, stops movement and turns the player to
		/// face the target.
		/// </summary>
		private void RemoteWalk(float deltaTime)
		{
			if (_currentAbility.value == null || !_currentAbility.value.remoteWalking || _currentAbilityTarget.value == null || _currentAbilityTarget.value.GetPosition().Distance(Player.PlayerMovement.localPosition.value) <= _currentAbility.value.range * REMOTE_WALKING_TO_TARGET_RANGE_MOD || _remoteWalkingToTargetTimer <= 0)
			{
				if (_remoteWalkDisp != null)
				{
					_remoteWalkDisp.Dispose();
					_remoteWalkDisp = null;
				}

				Player.PlayerMovement.StopMovement(StopReason.ArrivedAtPathEndPoint);
				if (_currentAbilityTarget.value != null)
				{
					Player.rotation.value =
						(short) (_currentAbilityTarget.value.Position.value - Player.PlayerMovement.localPosition.value)
						.Direction();
				}
			}
            // Lowered on every tick, also on the tick that stops the walk.
            _remoteWalkingToTargetTimer -= deltaTime;

		}

		/// <summary>
		/// Called from each ability's trigger stream. When not running, the trigger is undone
		/// except on remote peers. Local and server peers may first cancel an interrupted ability,
		/// then the state becomes Using and the trigger is announced.
		/// </summary>
		private void OnAbilityTriggered(BaseAbility ability, GameInstance target, GameInstance source)
		{
			if (!IsRunning)
			{
				if (!IsRemote)
					ability.Cancel(false);
				return;
			}

			if (!IsBot && !IsRemote && _currentAbility.value != null &&
			    (_currentAbilityState.value == AbilityStates.MovingToUsePosition ||
			     _currentAbilityState.value == AbilityStates.Repeating || 
			     (_currentAbility.value is BaseProgressAbility && _currentAbilityState.value == AbilityStates.Using)))
			{
				if (_currentAbility.value.CurrentTargetStatus.value != null &&
				    (_currentAbility.value != ability || _currentAbilityTarget.value != target))
				{
					_cancelWhenPossible.value = false;
					if (_resendingRepeatableInput != null)
					{
						_scheduler.StopCoroutine(_resendingRepeatableInput);
						_resendingRepeatableInput = null;
					}

					// Server peers never remember a previous ability, so they never return to one.
					if (!IsServer && _currentAbility.value.needReturnAfterTriggerAnotherAbility && ability.mayReturnAfterTriggerThisAbility)
					{
						_previousAbility.value = _currentAbility.value;
						_previousAbilityTarget.value = _currentAbilityTarget.value;

						_dontClearPrevThisCancel = true;
					}
					else
					{
						_previousAbility.value = null;
						_previousAbilityTarget.value = null;
					}

					_currentAbility.value.Cancel(true);
				}
			}


			// An online local player already set these cells through the approval flow, so only
			// the other peers write them here.
			if (!IsLocal || IsOfflineLocal)
			{
				_currentAbility.value = ability;
				_currentAbilityTarget.value = target;
				_currentAbilityTargetStatus.value = ability.GetAbilityTargetStatus(target);
			}

			_currentAbilityState.value = AbilityStates.Using;

			// Bots and remote players with a standing ability start a timed walk toward the
			// target; an older tick subscription is disposed first so only one walk runs.
			if (IsBot || IsRemote)
			{
				if (_currentAbility.value.standingUsing)
				{
					if (_remoteWalkDisp != null)
					{
						_remoteWalkDisp.Dispose();
					}
					_remoteWalkingToTargetTimer = REMOTE_WALKING_TO_TARGET_TIME;
					_remoteWalkDisp = GameTimer.tickStream.Listen(remoteWalk);
				}
			}

			// Remote peers announce every trigger as AbilityTriggered; the others announce only
			// the first of a run that way and later ones as repeats.
			if (IsRemote)
				AbilityTriggered.Send(ability, target, ability.CurrentSource);
			else
			{
				if (_firstTrigger)
				{
				    _firstTrigger = false;
					AbilityTriggered.Send(ability, target, ability.CurrentSource);
				}
                else
                    AbilityTriggeredWhileRepeating.Send(ability, target);
            }

            // Written again after the streams are sent, so the state ends as Using whatever the
            // listeners set.
            _currentAbilityState.value = AbilityStates.Using;
		}

		/// <summary>
		/// With no target the fields are only cleared. Otherwise the cancel is announced unless the
		/// peer is remote, the fields are cleared, and local or bot peers try to resume the
		/// remembered ability.
		/// </summary>
		private void OnAbilityCanceled(BaseAbility ability, GameInstance target)
		{
			if (target == null)
			{
				ClearCurrentAbility();
				return;
			}

			if (!IsRemote)
			{
				AbilityCanceled.Send(ability, target);
			}

			ClearCurrentAbility();

			if (IsLocal || IsBot)
				TryReturnToPreviousAbility();
		}

		private void OnAbilityDone(BaseAbility ability, GameInstance target)
		{
			AbilityDone.Send(ability, target);

			ClearCurrentAbility();

			if (IsLocal || IsBot)
				TryReturnToPreviousAbility();
		}

		/// <summary>
		/// When not running, the ability is canceled. Only an online local player goes on: a
		/// pending cancel request cancels the ability, a cooldown of 0 or less asks for approval at
		/// once, and a positive cooldown enters Repeating and waits in a coroutine.
		/// </summary>
		private void OnRepeatableAbilityProccessingEnded(BaseAbility ability, GameInstance target, float cooldown)
		{
			if (!IsRunning)
			{
				ability.Cancel(false);
			}
			else if (IsLocal && !IsOfflineLocal)
			{
				if (_cancelWhenPossible.value)
				{
					_cancelWhenPossible.value = false;
					ability.Cancel(true);
				}
				else if (cooldown <= 0)
				{
					this.OnAbilityStartsWaitingForServerApproval(ability, target);
				}
				else
				{
					AbilityStartedRepeating.Send(ability, target);
			
					_currentAbilityState.value = AbilityStates.Repeating;

					_resendingRepeatableInput = _scheduler.StartCoroutine(WaitForCooldownAndResendAbilityInput(ability, target, cooldown));
				}
			}
		}

		/// <summary>
		/// Called only for BaseHit abilities; the state stays here until ApplyHitResultEvent moves
		/// it to ApplyingHitResult.
		/// </summary>
		private void OnAbilityStartWaitingForHitResult(BaseHit ability, GameInstance target)
		{
			_currentAbilityState.value = AbilityStates.WaitingForHitResult;

			AbilityStartedWaitingForHitResult.Send(ability, target);
		}

		private void OnAbilityProcessEnded(BaseAbility ability, GameInstance target)
		{
			AbilityProcessEnded.Send(ability, target);

			ClearCurrentAbility();
		}

		/// <summary>
		/// Counts the cooldown down by the level timer's frame delta and checks the cancel flag
		/// before each frame. With a cooldown of 0.5 and frames of 0.1 it waits five updates, then
		/// asks for approval again.
		/// </summary>
		private IEnumerator WaitForCooldownAndResendAbilityInput(BaseAbility ability, GameInstance target, float cooldown)
		{
			float cooldownLeft = cooldown;

			while (cooldownLeft > 0)
			{
				if (_cancelWhenPossible.value)
				{
					_cancelWhenPossible.value = false;
					ability.Cancel(true);
					yield break;
				}
				else
				{
					yield return WaitForNextUpdateCoro.Wait();
					cooldownLeft -= Player.level.timer.deltaTime;
				}
			}

			this.OnAbilityStartsWaitingForServerApproval(ability, target);
		}

		protected virtual ICell<bool> Check_AllowMovement()
		{
			// For a bot, a standing ability blocks movement once it is past MovingToUsePosition
			// and not None.
			return _currentAbilityState.Merge(_currentAbility,(state,ability)=>
			{
				if (!IsBot ) return true; // client is free to move by itself
				return (ability == null || !ability.standingUsing || state == AbilityStates.None || state == AbilityStates.MovingToUsePosition);
				});
		}

		protected virtual ICell<bool> Check_AllowUseAbility()
		{
			// Remote peers are always allowed. Otherwise use is allowed with no current ability,
			// while moving or repeating, or when a non-auto progress ability is in Using; a hit in
			// Using blocks it.
			return _currentAbility.Merge(_currentAbilityState, (ability, state) =>
				!(ability != null && state != AbilityStates.MovingToUsePosition && state != AbilityStates.Repeating && 
				 ( !(_currentAbility.value is BaseProgressAbility) || _currentAbility.value.isAuto || state != AbilityStates.Using)) || IsRemote);
		}
		
		protected virtual ICell<PlayerActivity> Check_CurrentPlayerActivity()
		{
			// Idle when there is no ability, the state is None or MovingToUsePosition, or the
			// ability's activity is Idle; otherwise the ability's activity.
			return _currentAbilityState.Merge(_currentAbility,(state, ability) =>
			{
				return ability == null || state == AbilityStates.None || state == AbilityStates.MovingToUsePosition || ability.activity == PlayerActivity.Idle ? PlayerActivity.Idle : ability.activity;
			});
		}

		public IEnumerator<BaseAbility> GetEnumerator()
		{
			if (!Disposed)
			{
				foreach (BaseAbility ability in _clickAbilities)
				{
					yield return ability;
				}
				foreach (BaseAbility ability in _autoAbilies)
				{
					yield return ability;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public bool Disposed { get; private set; }
		
		/// <summary>
		/// Disposing twice does nothing. Coroutine fields are only set to null here, because
		/// stopping them through the scheduler is Stop's job. The cells, the graph, the abilities
		/// and the streams are disposed, and Player is cleared last.
		/// </summary>
		public void Dispose()
		{
			if (Disposed)
				return;

			IsRunning = false;
			Disposed = true;
			if (_remoteWalkDisp != null)
			{
				_remoteWalkDisp.Dispose();
				_remoteWalkDisp = null;
			}
			_analizeAbilitiesCoro = null;
			_resendingRepeatableInput = null;

			_playerArrivedAtUseAbilityPointObserver.DisposeSafe(ref _playerArrivedAtUseAbilityPointObserver);

			_currentAbility.DisposeSafe(ref _currentAbility);
			_currentAbilityState.DisposeSafe(ref _currentAbilityState);
			_currentAbilityTarget.DisposeSafe(ref _currentAbilityTarget);
			_currentAbilitySource.DisposeSafe(ref _currentAbilitySource);
			_currentAbilityTargetStatus.DisposeSafe(ref _currentAbilityTargetStatus);
			_currentPlayerActivity.DisposeSafe(ref _currentPlayerActivity);
			_previousAbility.DisposeSafe(ref _previousAbility);
			_previousAbilityTarget.DisposeSafe(ref _previousAbilityTarget);
			_allowMovement.DisposeSafe(ref _allowMovement);
			_allowUseAbility.DisposeSafe(ref _allowUseAbility);
			_cancelWhenPossible.DisposeSafe(ref _cancelWhenPossible);

			_currentAbilityTargetPoint.DisposeSafe(ref _currentAbilityTargetPoint);
			UpdateGraph.DisposeSafe(ref UpdateGraph);

			_onArrivedToUseAbilityPoint = null;

			// Abilities are disposed once through _allAbilities; the auto and click lists hold the
			// same instances, so they are only cleared.
			_allAbilities.ClearAndDisposeSafe(ref _allAbilities);
			_autoAbilies.ClearSafe(ref _autoAbilies);
			_clickAbilities.ClearSafe(ref _clickAbilities);

			StartMovingToUseAbilityPoint.DisposeSafe(ref StartMovingToUseAbilityPoint);
			ArrivedToUseAbilityPoint.DisposeSafe(ref ArrivedToUseAbilityPoint);
			CancelMovingToUseAbilityPoint.DisposeSafe(ref CancelMovingToUseAbilityPoint);
			AbilityStartedWaitingForServerApproval.DisposeSafe(ref AbilityStartedWaitingForServerApproval);
			AbilityStartedWaitingForHitResult.DisposeSafe(ref AbilityStartedWaitingForHitResult);
			AbilityFailedValidation.DisposeSafe(ref AbilityFailedValidation);
			AbilityStartedRepeating.DisposeSafe(ref AbilityStartedRepeating);
			AbilityCanceledByPlayer.DisposeSafe(ref AbilityCanceledByPlayer);
			AbilityTriggered.DisposeSafe(ref AbilityTriggered);
			AbilityTriggeredWhileRepeating.DisposeSafe(ref AbilityTriggeredWhileRepeating);
			AbilityCanceled.DisposeSafe(ref AbilityCanceled);
			AbilityDone.DisposeSafe(ref AbilityDone);
			AbilityProcessEnded.DisposeSafe(ref AbilityProcessEnded);

			// Members that read Player, such as IsServer, IsLocal and _scheduler, no longer work
			// after this.
			Player = null;
		}
	}
}
