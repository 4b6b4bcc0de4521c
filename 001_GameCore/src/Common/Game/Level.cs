/*
 * Holds one match's game state: the instances, the spawn points and the lazily built reactive
 * counters over survivors and generators that yield results such as power on or survivors lost.
 * Setup runs in order: InitStates creates the timer, InitDistancesAndVisibility builds the
 * distance and visibility helpers and starts the periodic graph update, and InitAll prepares,
 * starts and initialises every instance before ReadyStream turns true. SerializeAll packs all
 * instances into a StartGameMessage and Deserialize rebuilds them from one. Dispose tears
 * everything down, stopping the update loop through the Disposing flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using UniRx;
using UnityEngine;
using GameCore.Common.Game.Abilities;
using GameCore.Multiplayer;
using GameSimulation.Utils;
using JetBrains.Annotations;

namespace GameCore.Common.Game
{
	public class Level : OrganizedCollection
	{
		public const int chestsSurvivorTotal = 6;
		public const int chestsManiacTotal = 1;
		public const int generatorsNeeded = 5;
		public const int generatorsTotal = 7;
		public const float noStepsDistance = 7.5f;
		public const float MainGraphUpdatePeriod = 0.2f;
		public const float StepTriggerDistance = 2f;
		private Coro _graphUpdateCoro;
		public IGameHost GameHost;
		public Logger Logger;
		public GameTimer timer;

		public Cell<bool> ReadyStream = new Cell<bool>();

		public GameRandom random = new GameRandom();
		public RoutineScheduler scheduler = new RoutineScheduler();
		public List<SpawnData> spawnPoints = new List<SpawnData>();
		/// <summary>
		/// Source of instance ids: AddInstance pre-increments it, so the first id handed out is 1.
		/// </summary>
		private short _instanceCounter = 0;
		private CellsGraph _updateGraph = new CellsGraph();

		public float lowFearLevel = 0.2f;

		/// <summary>
		/// Network-replicated count of generators still needed; InitStates feeds it from the
		/// locally computed generatorsLeft only when isServer is true.
		/// </summary>
		[NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.MinFrequency)]
		public GameInstanceState<int> generatorsLeftState = new GameInstanceState<int>(GameInstanceStatePhase.Normal);

		private SpawnData _maniacSpawn;
		public MapSize _mapSize;

		private ICell<int> _woundedSurvivors;
		private ICell<int> _deadSurvivors;
		private ICell<int> _escapedSurvivors;
		private ICell<int> _activeSurvivors;
		private ICell<int> _aliveSurvivors;
		private ICell<int> _lockedSurvivors;

		private ICell<int> _generatorsRepaired;

		private ICell<int> _generatorsLeft;
		private ICell<bool> _powerOn;
		private ICell<bool> _noAlive;

		private ICell<bool> _survivorsLoose;

		public static Dictionary<short, object> PathfindingControllers = new Dictionary<short, object>();
		public static Dictionary<short, object> PhysicsControllers = new Dictionary<short, object>();

		public Stream<PlayerObject, DropObject> dropCollectStream = new Stream<PlayerObject, DropObject>();
		public Stream<Step> steps = new Stream<Step>();


        public Level()
        {
        }

		public bool Disposing { get; private set; }
		public CellsGraph UpdateGraph => _updateGraph;

		public LevelDistances LevelDistances { get; protected set; }
		public LevelVisibility LevelVisibility { get; protected set; }
		public LevelAbilities LevelAbilities { get; protected set; }

		public override bool isServer => false;

		/// <summary>
		/// Looked up by spawn type on first access and cached in _maniacSpawn, so later changes to
		/// spawnPoints are not seen while the cached value is non-null.
		/// </summary>
		public SpawnData maniacSpawn
		{
			get
			{
				if (_maniacSpawn == null)
				{
					_maniacSpawn = spawnPoints.FirstMatch(sp => sp.type == SpawnType.Maniac);
				}

				return _maniacSpawn;
			}
		}

		/// <summary>
		/// The survivor counters below all follow one pattern: the first read builds a cell
		/// counting survivors that meet the condition, and later reads return that cached cell.
		/// </summary>
		public ICell<int> woundedSurvivors => _woundedSurvivors ?? (_woundedSurvivors = survivors.MergeIntoConditionalCounter(pl => pl.isWounded));

		public ICell<int> deadSurvivors => _deadSurvivors ?? (_deadSurvivors = survivors.MergeIntoConditionalCounter(pl => pl.isDead));

		public ICell<int> escapedSurvivors => _escapedSurvivors ?? (_escapedSurvivors = survivors.MergeIntoConditionalCounter(pl => pl.isEscaped));

		public ICell<int> activeSurvivors => _activeSurvivors ?? (_activeSurvivors = survivors.MergeIntoConditionalCounter(pl => pl.isActive));

		public ICell<int> aliveSurvivors => _aliveSurvivors ?? (_aliveSurvivors = survivors.MergeIntoConditionalCounter(pl => pl.isAlive));

		/// <summary>
		/// Built once, from the survivors present at first access. The first merge is true when no
		/// one is locked, or when someone is locked but no survivor's current ability is FreeSelf;
		/// the second merge also requires zero active survivors. Example: locked 2, nobody using
		/// FreeSelf, active 0 gives true; the same with one survivor using FreeSelf gives false.
		/// </summary>
		public ICell<bool> survivorsLoose
		{
			get
			{
				if (_survivorsLoose != null) return _survivorsLoose;
				var list = new List<ICell<bool>>(survivors.Count);
				for (int i = 0, cnt = survivors.Count; i < cnt; i++)
				{
					var pl = survivors[i];	
					list.Add(pl.PlayerAbilities.CurrentAbility.Map(ability => ability != null && ability.GetType() == typeof(FreeSelf)));
				}
				var cSomeoneFreeSelf = list.MergeAnyTrue(c => c);
				_survivorsLoose = cSomeoneFreeSelf
					.Merge(lockedSurvivors, (someoneFreeSelf, locked) => !(someoneFreeSelf || locked <= 0) || locked == 0)
					.Merge(activeSurvivors, (prev, active) => prev && active == 0);
				return _survivorsLoose;
			}
		}

		public ICell<bool> noAlive => _noAlive ?? (_noAlive = aliveSurvivors.Map(val => val == 0));

		public ICell<int> lockedSurvivors => _lockedSurvivors ?? (_lockedSurvivors = survivors.MergeIntoConditionalCounter(pl => pl.isLocked));

		public ICell<int> generatorsRepaired => _generatorsRepaired ?? (_generatorsRepaired = generators.MergeIntoConditionalCounter(gen => gen.repaired));

		/// <summary>
		/// While isServer is false this returns the replicated state; otherwise it is
		/// generatorsNeeded minus repaired, e.g. 3 repaired gives 5 - 3 = 2.
		/// </summary>
		public ICell<int> generatorsLeft => !isServer ? generatorsLeftState : _generatorsLeft ?? (_generatorsLeft = generatorsRepaired.Map(repaired => generatorsNeeded - repaired));

		/// <summary>
		/// True only when the remaining count is exactly 0, e.g. after 5 repairs.
		/// </summary>
		public ICell<bool> powerOn => _powerOn ?? (_powerOn = generatorsLeft.Map(left => left == 0));

		/// <summary>
		/// Must run before InitDistancesAndVisibility, which passes the timer created here into
		/// LevelDistances.
		/// </summary>
		public void InitStates()
		{
			timer = new GameTimer();
			if (isServer)
			{
				generatorsLeftState.SetInputCell(generatorsLeft);
			}
		}

		/// <summary>
		/// Registers the instance with a fresh id and a back-reference to this level.
		/// </summary>
		public void AddInstance(GameInstance instance)
		{
			instance.instanceId = ++this._instanceCounter;
			instance.level = this;
			instances.Add(instance);
		}

		/// <summary>
		/// LevelVisibility is built on the LevelDistances created just before it. The graph update
		/// coroutine is started here and is stopped by ClearLevel or ends once the level is
		/// disposing.
		/// </summary>
		public void InitDistancesAndVisibility(List<GameInstance> objects, bool server, IRaycaster raycaster)
		{
			this.LevelDistances = new LevelDistances(objects, timer, server, UpdateGraph);
			this.LevelVisibility = new LevelVisibility(this.LevelDistances, objects, raycaster);
			_graphUpdateCoro = scheduler.StartCoroutine(UpdateGraphCoro(MainGraphUpdatePeriod));
		}

		/// <summary>
		/// Order matters: players resolve level objects first, then LevelAbilities is built, every
		/// instance is prepared, players start, instances init, ReadyStream signals readiness, and
		/// player stats init last.
		/// </summary>
		public void InitAll()
		{
			players.ForEach(pl => pl.InitDependingOnLevelObjects());
			InitAbilities(instances);
			PrepareInstances(instances);
			
			players.ForEach(pl => pl.Start());
			foreach (var instance in instances)
			{
				instance.Init();
			}
			ReadyStream.value = true;
			for (int i = 0, cnt = players.Count; i < cnt; i++)
			{
				players[i].PlayerStats.Init();
			}
		}

		private void InitAbilities(List<GameInstance> objects)
		{
			this.LevelAbilities = new LevelAbilities(objects, UpdateGraph);
		}

		private void PrepareInstances(List<GameInstance> objects)
		{
			foreach (var instance in objects)
			{
				instance.Prepare();
			}
		}

		/// <summary>
		/// Updates the shared cell graph every period seconds (0.2 s from
		/// InitDistancesAndVisibility) until Disposing or Disposed is set.
		/// </summary>
		private IEnumerator UpdateGraphCoro(float period)
		{
			while (!Disposing && !Disposed)
			{
				this.UpdateGraph.Update();
				yield return WaitForSecondsCoro.Wait(period);
			}
		}

		/// <summary>
		/// Drop instances are written first and all other instances after them, so every instance
		/// appears once in CreatedObjects, stamped with the current timer time.
		/// </summary>
		public StartGameMessage SerializeAll()
		{
			var msg = new StartGameMessage();
			msg.Timestamp = timer.timeInMiliseconds;
			var count = instances.Count;
			GameInstance instance;
			for (int i = 0; i < count; i++)
			{
				instance = instances[i];
				if (instance.GetInstanceType() != GameInstanceType.Drop) continue;
				msg.CreatedObjects.Add(instance.Create());
			}
			count = instances.Count;
			for (int i = 0; i < count; i++)
			{
				instance = instances[i];
				if (instance.GetInstanceType() == GameInstanceType.Drop) continue;
				msg.CreatedObjects.Add(instance.Create());
			}
			return msg;
		}

		/// <summary>
		/// An entry of type Level is applied to this object itself and adds it to its own instance
		/// list; every other entry gets a new instance from the factory, linked to this level.
		/// </summary>
		public void Deserialize(StartGameMessage message)
		{
			foreach (var info in message.CreatedObjects)
			{
				if (info.InstanceType == GameInstanceType.Level)
				{
					level = this;
					Create(info);
					this.instances.Add(this);
					continue;
				}
				var instance = GameInstanceFactory.Create(info);
				instance.level = this;
				instance.Create(info);
				this.instances.Add(instance);
			}
		}

		public void SendNotification(MinimapNotification notification)
		{
			foreach (var player in players)
			{
				player.SendNotification(notification);
			}
		}

		/// <summary>
		/// Linear search by id; returns null when no instance has it.
		/// </summary>
		public GameInstance GetTarget(int instanceId)
		{
			foreach (var instance in this.instances)
			{
				if (instance.instanceId == instanceId) return instance;
			}
			return null;
		}

		/// <summary>
		/// With ignore true, spawn points flagged ignore are excluded; with false, every point of
		/// the type qualifies.
		/// </summary>
		public SpawnData GetRandomSpawnPoint(SpawnType type, bool ignore = false)
		{
			return spawnPoints.Where(sp => sp.type == type && (!ignore || !sp.ignore)).ToList().Random();
		}

		public SpawnData GetRandomSpawnPoint()
		{
			return spawnPoints.Random();
		}

		public Point GetRandomPoint()
		{
			return _mapSize.GetRandomPoint(random);
		}

		/// <summary>
		/// Stops the graph update coroutine started in InitDistancesAndVisibility and empties the
		/// spawn points after the base class clears its state.
		/// </summary>
		public override void ClearLevel()
		{
			base.ClearLevel();
			scheduler.StopCoroutine(_graphUpdateCoro);
			_graphUpdateCoro = null;
			spawnPoints.Clear();
		}

		public override void Dispose()
		{
			if (Disposed) return;
			// Set first so the graph update coroutine leaves its loop on its next check, even
			// before the base class marks the level Disposed.
			Disposing = true;
			if (this.LevelDistances != null)
			{
				this.LevelDistances.Dispose();
				this.LevelDistances = null;
			}
			if (this.LevelVisibility != null)
			{
				this.LevelVisibility.Dispose();
				this.LevelVisibility = null;
			}
			if (this.LevelAbilities != null)
			{
				this.LevelAbilities.Dispose();
				this.LevelAbilities = null;
			}
			GameHost = null;
			if (Logger != null)
			{
				Logger.Dispose();
				Logger = null;
			}
			if (timer != null)
			{
				timer.Dispose();
				timer = null;
			}
			GameCore.Tools.Extensions.DisposeSafe(ReadyStream, ref ReadyStream);
			if (random != null)
			{
				random.Dispose();
				random = null;
			}
			if (_woundedSurvivors != null)
			{
				_woundedSurvivors.Dispose();
				_woundedSurvivors = null;
			}
			if (_deadSurvivors != null)
			{
				_deadSurvivors.Dispose();
				_deadSurvivors = null;
			}
			if (_escapedSurvivors != null)
			{
				_escapedSurvivors.Dispose();
				_escapedSurvivors = null;
			}
			if (_activeSurvivors != null)
			{
				_activeSurvivors.Dispose();
				_activeSurvivors = null;
			}
			if (_generatorsRepaired != null)
			{
				_generatorsRepaired.Dispose();
				_generatorsRepaired = null;
			}
			if (_generatorsLeft != null)
			{
				_generatorsLeft.Dispose();
				_generatorsLeft = null;
			}
			if (_powerOn != null)
			{
				_powerOn.Dispose();
				_powerOn = null;
			}
			_maniacSpawn = null;
			if (spawnPoints != null)
			{
				spawnPoints.Clear();
				spawnPoints = null;
			}
			if (steps != null)
			{
				steps.Dispose();
				steps = null;
			}
			if (dropCollectStream != null)
			{
				dropCollectStream.Dispose();
				dropCollectStream = null;
			}
			_graphUpdateCoro = null;
			if (_updateGraph != null)
			{
				_updateGraph.Dispose();
				_updateGraph = null;
			}
			if (scheduler != null)
			{
				scheduler.Dispose();
				scheduler = null;
			}
			// The base dispose runs last, after the helpers and cells owned here are released.
			base.Dispose();
		}
	}
}
