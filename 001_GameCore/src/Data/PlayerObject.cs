/*
 * Models one player in a match as a set of reactive cells, replicated state values and event
 * streams, plus the subsystems that own properties, skills, abilities, items, effects, stats,
 * movement, AI, relay and recovery. Setup runs in order: PreInit builds most subsystems and
 * creates PlayerAbilities once playerDataState first holds data, InitDependingOnLevelObjects then
 * wires movement, the derived state cells and the server-only survivor trackers, and Start starts
 * the subsystems. On the server, Update advances heal, free and death progress from the actors
 * working on this player and counts down recovery. On every side, Update ages minimap
 * notifications and footsteps. Destroy and Dispose tear the state down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore.Common.Game.AI;
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Common.Game.Items;
using GameCore.Common.Game.Movement;
using GameCore.Common.Game.Multiplayer;
using GameCore.Common.Game.Properties;
using GameCore.Common.Game.Skills;
using GameCore.Common.Game.Stats;
using GameCore.Data.Info;
using GameCore.Data.MapObjects;
using GameCore.Multiplayer;
using GameCore.Tools;
using ZergRush.ReactiveCore;
using UnityEngine;
using GameCore.Common.Game;

namespace GameCore.Data
{
    /// <summary>
    /// The game object for a player; most behaviour is delegated to the Player* subsystems, and the
    /// flags read here (isServer, isLocal, level, tails) come from GameInstance.
    /// </summary>
    public class PlayerObject : GameInstance
    {
        #region Static values

        /// <summary>
        /// Distance that must build up in WalkedDistanceAfterLastStepSpawn before the server
        /// survivor position handler may emit a footstep.
        /// </summary>
        public const float MinWalkedDistanceToSpawnStep = 1;

        #endregion

        #region Serialized values

        /// <summary>
        /// Sent by the server for walking survivors with the step position and the current value of
        /// PlayerProperties.steps.
        /// </summary>
        public Stream<Point, float> SpawnStepStream = new Stream<Point, float>();
        public Stream<Scream> screamStream = new Stream<Scream>();
        public Stream<Scream> screamInternalStream = new Stream<Scream>();
        public Stream<DamageType> damageStream = new Stream<DamageType>();
        public Stream<string> specialActionStream = new Stream<string>();
        public Stream<HitInfo> hitStream = new Stream<HitInfo>();
        public Stream<GameInstance> attackStream = new Stream<GameInstance>();
        public Stream<float> speedStream = new Stream<float>();
        public Stream<string, float> soundStream = new Stream<string, float>();
        public Stream<int> expStream = new Stream<int>();
        public Stream<string> messagesStream = new Stream<string>();
        public Stream<HitResultTypes> successAttack = new Stream<HitResultTypes>();
        public Stream<ThrowInfo> throwStream = new Stream<ThrowInfo>();
        public Stream<HitResultTypes> attackedStream = new Stream<HitResultTypes>();
        public Stream<int> emotionStream = new Stream<int>();
        public GameInstanceState<uint> SendRate = new GameInstanceState<uint>(GameInstanceStatePhase.Normal);

        #endregion

        #region Non-Serialized values

        /// <summary>
        /// PlayerProperties, PlayerSkills and most other subsystems are built in PreInit.
        /// PlayerMovement is built in InitDependingOnLevelObjects, and PlayerAbilities only once
        /// playerDataState holds a non-null value.
        /// </summary>
        public PlayerProperties PlayerProperties;
        public PlayerMovement PlayerMovement;
        public PlayerAbilities PlayerAbilities;

        [StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public PlayerSkills PlayerSkills;

        [StateTarget(StateTargetTypes.OnlyLocal, StateUpdateFrequency.MinFrequency)]
        public PlayerItems PlayerItems;

        [StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency)]
        public PlayerEffects PlayerEffects;

        [StateTarget(StateTargetTypes.OnlyLocal, StateUpdateFrequency.MinFrequency)]
        public PlayerStats PlayerStats;

        public object PathFinder;

        public PlayerAI PlayerAI;
        public PlayerRelay PlayerRelay;
        /// <summary>
        /// The trackers exist only for survivors on the server, where InitDependingOnLevelObjects
        /// creates them; elsewhere they stay null.
        /// </summary>
        [NonSerialized] public ProgressTracker repairProgressTracker;
        [NonSerialized] public ProgressTracker healProgressTracker;
        [NonSerialized] public ProgressTracker fearProgressTracker;
        [NonSerialized] public ProgressTracker painProgressTracker;
        public PlayerRecover PlayerRecover;
        /// <summary>
        /// Footsteps with a remaining time that Update counts down; a step is removed once its time
        /// drops below zero.
        /// </summary>
        [NonSerialized] public CellList<Step> steps = new CellList<Step>();
        /// <summary>
        /// Holds at most one entry per event and target pair, because SendNotification updates a
        /// matching entry instead of adding a second one.
        /// </summary>
        [NonSerialized] public CellList<MinimapNotification> notifications = new CellList<MinimapNotification>();
        /// <summary>
        /// activity and state are driven by input cells set in InitDependingOnLevelObjects and keep
        /// their default values until then.
        /// </summary>
        [NonSerialized] public Cell<PlayerActivity> activity = new Cell<PlayerActivity>();
        [NonSerialized] public Cell<PlayerState> state = new Cell<PlayerState>();
        /// <summary>
        /// Mirrors state == Stunned once InitDependingOnLevelObjects has bound it.
        /// </summary>
        [NonSerialized] public Cell<bool> stunned = new BoolCell();
        [NonSerialized] public Cell<float> abilitySpeed = new Cell<float>(1);

        [NonSerialized, StateTarget(StateTargetTypes.OnlyLocal, StateUpdateFrequency.MinFrequency)]
        public GameInstanceStateCustom<PlayerObject, short> inspectingPlayer;

        public Cell<bool> expectingBeStunned = new Cell<bool>();
        public Anchor CamperAnchor;
        public Anchor StuckedAnchor;
        /// <summary>
        /// Reset to 0 only when a step is actually sent, so distance walked while steps are blocked
        /// keeps adding up and the next allowed move emits at once.
        /// </summary>
        public float WalkedDistanceAfterLastStepSpawn;
        public float IdleTime;
        public bool wasStunned;

        /// <summary>
        /// The first non-null value that reaches the binding in PreInit creates PlayerAbilities
        /// from that character's config.
        /// </summary>
        [NonSerialized, StateTarget(StateTargetTypes.All)]
        public GameInstanceState<PlayerData> playerDataState =
            new GameInstanceState<PlayerData>(GameInstanceStatePhase.Pre);

        // This state controls whether player is connected to play or not.
        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.MinFrequency)]
        public GameInstanceState<bool> connected = new GameInstanceState<bool>(true, GameInstanceStatePhase.Normal);

        /// <summary>
        /// Grows in Die by delta divided by the Survivor_death_time property while the player is
        /// locked; KillAndPlaceInCage sets it straight to 1.
        /// </summary>
        [NonSerialized, StateTarget(StateTargetTypes.All, StateUpdateFrequency.MinFrequency)]
        public GameInstanceStateProgress deathProgress = new GameInstanceStateProgress(GameInstanceStatePhase.Normal);

        /// <summary>
        /// PositionPrecisionFunc marks a change only after the point is at least 1 unit from the
        /// last sent value.
        /// </summary>
        [NonSerialized,
         StateTarget(StateTargetTypes.All, StateUpdateFrequency.HighFrequency, Range = StateDeliveryDistances.SmallRange)]
        public GameInstanceState<Point> position = new GameInstanceState<Point>(PositionPrecisionFunc,
            GameInstanceStatePhase.Pre);

        [NonSerialized,
         StateTarget(StateTargetTypes.AllInRange, StateUpdateFrequency.MediumFrequency,
             Range = StateDeliveryDistances.SmallRange)]
        public GameInstanceStateProgress healProgress = new GameInstanceStateProgress(GameInstanceStatePhase.Normal);

        [NonSerialized,
         StateTarget(StateTargetTypes.AllInRange, StateUpdateFrequency.MediumFrequency,
             Range = StateDeliveryDistances.SmallRange)]
        public GameInstanceStateProgress freeProgress = new GameInstanceStateProgress(GameInstanceStatePhase.Normal);

        [NonSerialized,
         StateTarget(StateTargetTypes.AllInRange, StateUpdateFrequency.MediumFrequency,
             Range = StateDeliveryDistances.SmallRange)]
        public GameInstanceStateProgress teleportProgress = new GameInstanceStateProgress(GameInstanceStatePhase.Normal);

        /// <summary>
        /// RotationPrecisionFunc uses a 10 degree threshold through Mathf.DeltaAngle, so a move
        /// from 355 to 3 counts as 8 degrees and does not pass it.
        /// </summary>
        [NonSerialized,
         StateTarget(StateTargetTypes.AllInRange, StateUpdateFrequency.HighFrequency,
             Range = StateDeliveryDistances.SmallRange)]
        public GameInstanceState<short> rotation = new GameInstanceState<short>(RotationPrecisionFunc,
            GameInstanceStatePhase.Normal);

        [NonSerialized, StateTarget(StateTargetTypes.OnlyLocal, StateUpdateFrequency.MediumFrequency)]
        public GameInstanceStateProgress recoverProgress = new GameInstanceStateProgress(GameInstanceStatePhase.Normal);

        [NonSerialized, StateTarget(StateTargetTypes.OnlyLocal, StateUpdateFrequency.MediumFrequency)]
        public GameInstanceStateProgress fear = new GameInstanceStateProgress(GameInstanceStatePhase.Normal);

        /// <summary>
        /// Remaining recovery time: Recover only ever raises it, the server Update lowers it by
        /// delta, and isRecovering reads it as true while it is above zero.
        /// </summary>
        [NonSerialized, StateTarget(StateTargetTypes.OnlyLocal, StateUpdateFrequency.MediumFrequency)]
        public GameInstanceState<float> recovery = new GameInstanceState<float>(GameInstanceStatePhase.Normal);

        [NonSerialized, StateTarget(StateTargetTypes.OnlyLocal, StateUpdateFrequency.HighFrequency)]
        public GameInstanceState<uint> lastHandledInput = new GameInstanceState<uint>(GameInstanceStatePhase.Normal);

        [NonSerialized, StateTarget(StateTargetTypes.OnlyLocal, StateUpdateFrequency.MinFrequency)]
        public GameInstanceState<int> gold = new GameInstanceState<int>(GameInstanceStatePhase.Normal);

        [NonSerialized, StateTarget(StateTargetTypes.OnlyLocal, StateUpdateFrequency.MediumFrequency)]
        public GameInstanceState<float> startTimer = new GameInstanceState<float>(3, GameInstanceStatePhase.Normal);

        #endregion

        #region Static constructor

        /// <summary>
        /// Cached costs shared by every PlayerObject, used as divisors in Heal, HealSelf and Free.
        /// Each is read from Config once, on first use.
        /// </summary>
        private static bool healCostGot;
        private static int _healCost;

        private static int healCost
        {
            get
            {
                // The lock makes check-flag-then-load a single step across threads; once loaded,
                // later changes to the config value are not seen.
                lock (GameInstance.sync)
                {
                    if (healCostGot) return _healCost;
                    healCostGot = true;
                    return _healCost = Config.Inst.CharacterProperties[(int) CharacterPropertyEnum.Survivor_heal].total;
                }
            }
        }

        private static bool healSelfCostGot;
        private static int _healSelfCost;

        private static int healSelfCost
        {
            get
            {
                lock (GameInstance.sync)
                {
                    if (healSelfCostGot) return _healSelfCost;
                    healSelfCostGot = true;
                    return _healSelfCost = Config.Inst.CharacterProperties[(int) CharacterPropertyEnum.Survivor_heal_self].total;
                }
            }
        }

        private static bool freeCostGot;
        private static int _freeCost;

        private static int freeCost
        {
            get
            {
                lock (GameInstance.sync)
                {
                    if (freeCostGot) return _freeCost;
                    freeCostGot = true;
                    return _freeCost = Config.Inst.CharacterProperties[(int) CharacterPropertyEnum.Survivor_free].total;
                }
            }
        }

        #endregion

        #region Static ctor finish

        /// <summary>
        /// Per-instance lists of players currently acting on this player, created on first use by
        /// GetAbilityActors for the matching property.
        /// </summary>
        private AbilityActors _healActors;
        private AbilityActors _healSelfActors;
        private AbilityActors _freeActors;

        public AbilityActors healActors
        {
            get { return _healActors ?? (_healActors = GetAbilityActors(CharacterPropertyEnum.Survivor_heal)); }
        }

        public AbilityActors healSelfActors
        {
            get
            {
                return _healSelfActors ?? (_healSelfActors = GetAbilityActors(CharacterPropertyEnum.Survivor_heal_self));
            }
        }

        public AbilityActors freeActors
        {
            get { return _freeActors ?? (_freeActors = GetAbilityActors(CharacterPropertyEnum.Survivor_free)); }
        }

        #endregion

        #region Any property access

        /// <summary>
        /// Each accessor in this region forwards to PlayerProperties, which therefore must already
        /// exist (it is created first in PreInit).
        /// </summary>
        public ICell<float> GetProperty(CharacterPropertyEnum property)
        {
            return PlayerProperties.GetProperty(property);
        }

        public ICell<bool> CanSeeMinimapEvent(MinimapEvent eventType)
        {
            return PlayerProperties.CanSeeEvent(eventType);
        }

        public ICell<bool> GetPropertyAny<TPropertyInterface>(Func<TPropertyInterface, bool> getter = null)
            where TPropertyInterface : class, IPropertyCarrier
        {
            return PlayerProperties.GetPropertyAny(getter);
        }

        public ICell<bool> GetPropertyAnyEffect<TPropertyInterface>(Func<TPropertyInterface, bool> getter = null)
            where TPropertyInterface : class, IPropertyCarrier
        {
            return PlayerProperties.GetPropertyAnyEffect(getter);
        }

        public ICell<bool> GetPropertyAnySkill<TPropertyInterface>(Func<TPropertyInterface, bool> getter = null)
            where TPropertyInterface : class, IPropertyCarrier
        {
            return PlayerProperties.GetPropertyAnySkill(getter);
        }

        #endregion

        public override Point GetPosition()
        {
            return position.value;
        }

        #region Main player properties

        public bool IsBot;

        public bool IsEnded;

        /// <summary>
        /// Looks up the character config by playerData.characterId, so it needs playerDataState to
        /// hold a value when read.
        /// </summary>
        public CharacterData data => Config.Inst.Characters[playerData.characterId];

        #endregion

        #region Implementation

        public override GameInstanceType GetInstanceType()
        {
            return GameInstanceType.Player;
        }

        public override Boolean IsPlayer
        {
            get { return true; }
        }

        public bool CheckState(PlayerState s)
        {
            return s == state.value;
        }

        public bool CheckState(PlayerState s1, PlayerState s2)
        {
            return CheckState(s1) || CheckState(s2);
        }

        public bool CheckState(PlayerState s1, PlayerState s2, PlayerState s3)
        {
            return CheckState(s1) || CheckState(s2) || CheckState(s3);
        }

        /// <summary>
        /// Linear scan against a single read of state; an empty list returns false.
        /// </summary>
        public bool CheckState(List<PlayerState> parameters)
        {
            var val = state.value;
            for (int i = 0, cnt = parameters.Count; i < cnt; i++)
            {
                if (parameters[i] == val) return true;
            }
            return false;
        }

        public ICell<float> speed
        {
            get { return PlayerProperties.speed; }
        }

        /// <summary>
        /// Returns false only for a drop already marked collected. Item drops return the result of
        /// PlayerItems.AddItem. A gold reward adds its count to gold and reports it as item 0. Any
        /// other drop, or one with no entity, returns true and adds nothing. The drop is not marked
        /// collected here.
        /// </summary>
        public bool Collect(DropObject drop)
        {
            if (drop.collected.value) return false;
            var itemToCollect = drop.Item;
            if (itemToCollect != null)
            {
                return PlayerItems.AddItem(itemToCollect);
            }

            if (drop.entity.value != null && drop.entity.value.Type == DropEntityTypes.GoldReward)
            {
                this.gold.value += drop.count.value;
                PlayerItems.SendAddItem(item: 0, count: drop.count.value);
            }

            return true;
        }

        public bool isRecovering
        {
            get { return recovery.value > 0; }
        }

        private ICell<bool> _isObservable;

        /// <summary>
        /// True while the player is neither dead nor escaped and is connected; composed the same
        /// way as isAlive.
        /// </summary>
        public ICell<bool> isObservable
        {
            get
            {
                return _isObservable ?? (_isObservable =
                           isDead.Merge(isEscaped, (p1, p2) => !p1 && !p2)
                               .Merge(connected, (p1, p2) => p1 && p2));
            }
        }

        private ICell<bool> _isActive;

        /// <summary>
        /// Like isObservable but also false while locked; for example a locked, connected player
        /// gives !false &amp;&amp; !true = false.
        /// </summary>
        public ICell<bool> isActive
        {
            get
            {
                return _isActive ?? (_isActive =
                           isDead.Merge(isLocked, (p1, p2) => !p1 && !p2).Merge(isEscaped, (p1, p2) => p1 && !p2)
                               .Merge(connected, (p1, p2) => p1 && p2));
            }
        }

        private ICell<bool> _isAlive;

        public ICell<bool> isAlive
        {
            get
            {
                return _isAlive ?? (_isAlive =
                           isDead.Merge(isEscaped, (p1, p2) => !p1 && !p2)
                               .Merge(connected, (p1, p2) => p1 && p2));
            }
        }

        /// <summary>
        /// Example: sent (0,0) and current (0.6,0.6) are about 0.85 apart, so the position is not
        /// treated as changed.
        /// </summary>
        static bool PositionPrecisionFunc(Point sent, Point cur)
        {
            return sent.Distance(cur) >= 1;
        }

        static bool RotationPrecisionFunc(short sent, short cur)
        {
            return Mathf.Abs(Mathf.DeltaAngle(sent, cur)) >= 10;
        }

        /// <summary>
        /// Used with IdToPlayer by inspectingPlayer, where the id 0 stands for no player.
        /// </summary>
        short PlayerToId(PlayerObject player)
        {
            return player != null ? player.instanceId : (short) 0;
        }

        /// <summary>
        /// Linear search of level.players; 0 or an id that is not found gives null.
        /// </summary>
        PlayerObject IdToPlayer(short id)
        {
            if (id == 0) return null;

            for (int i = 0, cnt = level.players.Count; i < cnt; i++)
            {
                PlayerObject player = level.players[i];
                if (player.instanceId == id) return player;
            }

            return null;
        }

        public override GameInstanceState<Point> PositionState { get { return position; } }

        /// <summary>
        /// Stays null-safe after Dispose has passed playerDataState through DisposeSafe.
        /// </summary>
        public PlayerData playerData => playerDataState == null ? null : playerDataState.value;

        #endregion

        #region Cells

        #region playerData

        private ICell<bool> _isWounded;

        public ICell<bool> isWounded
        {
            // These lazily built projections of state are created on first access and shared by
            // the composite cells above.
            get { return _isWounded ?? (_isWounded = state.Select(val => val == PlayerState.Wounded)); }
        }

        private ICell<bool> _isDead;

        public ICell<bool> isDead
        {
            get { return _isDead ?? (_isDead = state.Select(val => val == PlayerState.Dead)); }
        }

        private ICell<bool> _isEscaped;

        public ICell<bool> isEscaped
        {
            get { return _isEscaped ?? (_isEscaped = state.Select(val => val == PlayerState.Escaped)); }
        }

        private ICell<bool> _isLocked;

        public ICell<bool> isLocked
        {
            get { return _isLocked ?? (_isLocked = state.Select(val => val == PlayerState.Locked)); }
        }

        #endregion

        public override ICell<Point> Position
        {
            get { return position; }
        }

        #endregion

        public override void BeforeSerialize()
        {
        }

        /// <summary>
        /// Properties and skills are created before the binding because ability creation and the
        /// later subsystems may read them. The null check on PlayerAbilities keeps it from being
        /// rebuilt when playerData changes again, and the binding is registered in tails through
        /// OrganismWorkReactives.AddTo.
        /// </summary>
        protected override void PreInit()
        {
            PlayerProperties = new PlayerProperties(this);
            PlayerSkills = new PlayerSkills(this);
            OrganismWorkReactives.AddTo(playerDataState.Bind(data =>
            {
                if (PlayerAbilities != null) return;
                if (data == null) return;
                PlayerAbilities = new PlayerAbilities(player: this, data: Config.Inst.Characters[data.characterId]);
            }), tails);
            PlayerItems = new PlayerItems(this);
            PlayerEffects = new PlayerEffects(this);
            PlayerStats = new PlayerStats(this);
            PlayerRecover = new PlayerRecover(this);
        }

        /// <summary>
        /// Must run after PreInit and after playerData has been set, since it calls
        /// PlayerAbilities.Init and reads data.role; it also builds PlayerMovement, which Start
        /// needs.
        /// </summary>
        public void InitDependingOnLevelObjects()
        {
            inspectingPlayer = new GameInstanceStateCustom<PlayerObject, short>(PlayerToId, IdToPlayer);
            PlayerMovement = new PlayerMovement(this);
            PlayerAbilities.Init(this);
            activity.SetInputCell(PlayerAbilities.CurrentPlayerActivity);
            // state takes the highest State, as an int, among the effects that carry
            // IStateProperty, cast back to PlayerState; so when two effects disagree, the later
            // enum member wins. Whenever connected is false the result is Disconnected, whatever
            // the effects say.
            state.SetInputCell(PlayerEffects.GetPropertyCarriers<IStateProperty>()
                .MergeMaxNullable(p => (int) p.State.value)
                .Map(val => (PlayerState)val)
                .Merge(connected, (st, con) => con ? st : PlayerState.Disconnected));
            stunned.SetInputCell(state.Map(val => val == PlayerState.Stunned));

            if (data.role == Role.Survivor && isServer)
            {
                // Example: moves of 0.4, 0.4 and 0.3 bring the total to 1.1, which passes the
                // threshold of 1. If the player is Normal or Wounded, not under adrenaline and not
                // invisible, a step is sent at the new position and the total goes back to 0 (the
                // extra 0.1 is dropped). Otherwise the total is kept.
                OrganismWorkReactives.AddTo(position.BindHistoric((prevPos, pos) =>
                {
                    WalkedDistanceAfterLastStepSpawn += prevPos.Distance(pos);
                    if (WalkedDistanceAfterLastStepSpawn >= MinWalkedDistanceToSpawnStep)
                    {
                        if (state.value != PlayerState.Normal && state.value != PlayerState.Wounded) return;
                        if (PlayerEffects.AdrenalineEffect.active.value) return;
                        if (PlayerProperties.invisibility.value) return;
                        WalkedDistanceAfterLastStepSpawn = 0;
                        SpawnStepStream.Send(pos, PlayerProperties.steps.value);
                    }
                }), tails);
                // Each tracker is built on a PlayerProperties cell and level.random. Only fear and
                // pain get their subscribers here; the heal tracker is subscribed in OnActorAdded
                // on the player being healed.
                repairProgressTracker = new ProgressTracker(this, level.random, PlayerProperties.explosionChance, 0.01f);
                healProgressTracker = new ProgressTracker(this, level.random, PlayerProperties.hurtChance, 0.01f, -0.1f);
                fearProgressTracker = new ProgressTracker(this, level.random, PlayerProperties.fear, 1, -15);
                painProgressTracker = new ProgressTracker(this, level.random, PlayerProperties.pain, 1, -15);
                fearProgressTracker.Subscribe(CheckPlayerFear);
                painProgressTracker.Subscribe(CheckPlayerPain);
            }

            // Bots get AI where the match is simulated (the server, or the client playing offline).
            // The relay is started only for a local player in an online game.
            if (IsBot && isServer)
            {
                PlayerAI = new PlayerAI(this);
            }

            // A relay object is built for every player.
            PlayerRelay = new PlayerRelay(this);
            if (isLocal && !IsOfflineLocal)
            {
                PlayerRelay.Start();
            }
        }

        /// <summary>
        /// Call after InitDependingOnLevelObjects, which creates PlayerMovement. PlayerAI exists
        /// only for server bots, and recovery is started only for survivors.
        /// </summary>
        public void Start()
        {
            PlayerSkills.Start();
            PlayerItems.Start();
            PlayerMovement.Start();
            PlayerAbilities.Start();
            if (PlayerAI != null) PlayerAI.Start();
            if (PlayerRecover != null && data.role == Role.Survivor) PlayerRecover.Start();
        }

        public override void Prepare()
        {
        }

        /// <summary>
        /// On the server, a player who starts healing this one has its healProgressTracker
        /// subscribed to CheckPlayerHurt, so that healer must be a server survivor whose tracker
        /// exists.
        /// </summary>
        protected override void OnActorAdded(PlayerObject player, CharacterPropertyEnum property)
        {
            base.OnActorAdded(player, property);

            if (isServer)
            {
                switch (property)
                {
                    case CharacterPropertyEnum.Survivor_heal:
                        player.healProgressTracker.Subscribe(CheckPlayerHurt);
                        break;
                }
            }
        }

        /// <summary>
        /// Undoes the subscription made in OnActorAdded when the healer stops acting on this
        /// player.
        /// </summary>
        protected override void OnActorRemoved(PlayerObject player, CharacterPropertyEnum property)
        {
            base.OnActorRemoved(player, property);

            if (isServer)
            {
                switch (property)
                {
                    case CharacterPropertyEnum.Survivor_heal:
                        player.healProgressTracker.Unsubscribe();
                        break;
                }
            }
        }

        /// <summary>
        /// The scream goes out on the given player's screamStream at that player's position, with
        /// this object as the source.
        /// </summary>
        void CheckPlayerFear(PlayerObject player)
        {
            player.screamStream.Send(Scream.Create(this, ScreamType.Fear, player.position.value));
        }

        void CheckPlayerPain(PlayerObject player)
        {
            player.screamStream.Send(Scream.Create(this, ScreamType.Pain, player.position.value));
        }

        /// <summary>
        /// Unlike the fear and pain handlers, the scream goes out on this object's own stream, at
        /// the position of the player passed in.
        /// </summary>
        void CheckPlayerHurt(PlayerObject player)
        {
            screamStream.Send(Scream.Create(this, ScreamType.Pain, player.position.value));
        }

        /// <summary>
        /// Never shortens recovery: with 2 seconds left, Recover(1.5) keeps 2.
        /// </summary>
        public void Recover(float time)
        {
            this.recovery.value = Math.Max(time, recovery.value);
        }

        /// <summary>
        /// notificationTime is the default display time in Update's delta units.
        /// notificationDistance is the Maniac_notification property for maniacs and 0 for everyone
        /// else, and 0 turns off the range check in SendNotification.
        /// </summary>
        static float notificationTime = 5.0f;
        float notificationDistance => playerData.role == Role.Maniac
            ? GetProperty(CharacterPropertyEnum.Maniac_notification).value : 0.0f;

        public void SendNotification(MinimapNotification notification)
        {
            SendNotification(notification, notificationTime, notificationDistance);
        }

        public void SendNotification(MinimapNotification notification, float time)
        {
            SendNotification(notification, time, notificationDistance);
        }

        /// <summary>
        /// Notifications with MinimapEvent.None skip both filters. For other events the player must
        /// be able to see that event type, and when distance is positive the event must lie within
        /// that distance of the player. When an entry with the same event and target already
        /// exists, only its position and time are refreshed (its delay is kept) and the new object
        /// is dropped.
        /// </summary>
        public void SendNotification(MinimapNotification notification, float time, float distance)
        {
            if (notification == null) return;
            if (notification.minimapEvent != MinimapEvent.None &&
                CanSeeMinimapEvent(notification.minimapEvent).value == false)
                return;
            if (notification.minimapEvent != MinimapEvent.None && distance > 0 &&
                notification.position.Distance(position.value) > distance)
                return;

            notification.time = time;
            var existedNotification = notifications.FirstOrDefault(not =>
                not.minimapEvent == notification.minimapEvent && not.target == notification.target);
            if (existedNotification != null)
            {
                existedNotification.position = notification.position;
                existedNotification.time = notification.time;
            }
            else notifications.Add(notification);
        }

        /// <summary>
        /// Steps with zero or negative time are ignored rather than stored.
        /// </summary>
        public void AddStep(Step step)
        {
            if (step.time <= 0) return;
            steps.Add(step);
        }

        public void ShowEmotion(int emotion)
        {
            emotionStream.Send(emotion);
        }

        /// <summary>
        /// Skipped when disposed or while the level is disposing. On the server, survivors advance
        /// fear (and pain while wounded), heal, free and death progress, and every role counts down
        /// recovery and updates stats. Notifications and steps are aged on all sides.
        /// </summary>
        public override void Update(float delta)
        {
            if (Disposed) return;
            if (level.Disposing == true) return;

            base.Update(delta);

            if (isServer)
            {
                if (data.role == Role.Survivor)
                {
                    if (CheckState(PlayerState.Normal, PlayerState.Adrenaline, PlayerState.Wounded))
                    {
                        if ( this.fearProgressTracker == null ) return;
                        this.fearProgressTracker.value += delta;
                        if (isWounded.value)
                        {
                            painProgressTracker.value += delta;
                        }
                    }

                    // HealSelf runs after Heal in the same tick, so it sees the progress Heal has
                    // just added.
                    if (healProgress.value < 1)
                    {
                        Heal(delta);
                        HealSelf(delta);
                    }

                    if (freeProgress.value < 1)
                    {
                        Free(delta);
                    }

                    if (isLocked.value)
                    {
                        Die(delta);
                    }
                }

                if (this.recovery.value > 0)
                {
                    this.recovery.value -= delta;
                }

                PlayerStats.Update(delta);
            }

            // Each notification first spends its delay, then its time, and is removed on the tick
            // after both reach zero; i-- makes up for the removal so the next element is not
            // skipped.
            for (int i = 0; i < notifications.Count; i++)
            {
                var notification = notifications[i];
                if (notification.delay > 0) notification.delay -= delta;
                else if (notification.time > 0) notification.time -= delta;
                else
                {
                    notifications.Remove(notification);
                    i--;
                }
            }

            for (int i = 0; i < steps.Count; i++)
            {
                Step step = steps[i];
                step.time -= delta;
                if (step.time < 0)
                {
                    steps.Remove(step);
                    i--;
                }
            }
        }

        /// <summary>
        /// Each actor adds delta * power / healCost * actor.Power, and the amounts from several
        /// healers add up. Example: delta 0.1, power 2, healCost 10 and Power 1 give 0.02 per tick,
        /// so 50 such ticks take progress from 0 to 1. The same amount feeds the healer's
        /// healProgressTracker and SurvivorHeal stat. healProgress is not clamped at 1 here.
        /// </summary>
        private void Heal(float delta)
        {
            if (healProgress.value >= 1f)
            {
                healActors.ClearActors();
                return;
            }

            AbilityActors.Actor actor = null;
            for (int i = 0, cnt = healActors.Count; i < cnt; i++)
            {
                actor = healActors[i];
                if (actor == null) continue;
                if (actor.PropertyPower == null) continue;
                var power = actor.PropertyPower.value;
                var addProgress = delta * power / healCost * actor.Power;
                healProgress.value += addProgress;

                actor.Player.healProgressTracker.value += addProgress;
                actor.Player.PlayerStats.AddStat(PlayerStat.SurvivorHeal, addProgress);
            }
        }

        /// <summary>
        /// Same formula as Heal but divided by the heal-self cost; it adds to the same healProgress
        /// and is counted under the same SurvivorHeal stat.
        /// </summary>
        private void HealSelf(float delta)
        {
            if (healProgress.value >= 1f)
            {
                healSelfActors.ClearActors();
                return;
            }

            AbilityActors.Actor actor = null;
            for (int i = 0, cnt = healSelfActors.Count; i < cnt; i++)
            {
                actor = healSelfActors[i];
                if (actor == null) continue;
                if (actor.PropertyPower == null) continue;
                var power = actor.PropertyPower.value;
                var addProgress = delta * power / healSelfCost * actor.Power;
                healProgress.value += addProgress;
                
                actor.Player.healProgressTracker.value += addProgress;
                actor.Player.PlayerStats.AddStat(PlayerStat.SurvivorHeal, addProgress);
            }
        }

        /// <summary>
        /// Same per-actor formula with freeCost. It raises freeProgress and the SurvivorFree stat
        /// but feeds no tracker.
        /// </summary>
        private void Free(float delta)
        {
            if (freeProgress.value >= 1f)
            {
                freeActors.ClearActors();
                return;
            }

            AbilityActors.Actor actor = null;
            for (int i = 0, cnt = freeActors.Count; i < cnt; i++)
            {
                actor = freeActors[i];
                if (actor == null) continue;
                if (actor.PropertyPower == null) continue;
                var power = actor.PropertyPower.value;
                var addProgress = delta * power / freeCost * actor.Power;
                freeProgress.value += addProgress;
                actor.Player.PlayerStats.AddStat(PlayerStat.SurvivorFree, addProgress);
            }
        }

        /// <summary>
        /// If the survivors have already lost, the player is caged and killed at once. Otherwise
        /// progress rises by delta / death time; for example a 60 second death time and a 0.5 delta
        /// add about 0.0083, so about 120 such ticks fill it.
        /// </summary>
        void Die(float delta)
        {
            if (level.survivorsLoose.value)
            {
                this.KillAndPlaceInCage();
                return;
            }

            var timeToDie = PlayerProperties.GetProperty(CharacterPropertyEnum.Survivor_death_time).value;
            this.deathProgress.value += delta / timeToDie;
        }

        /// <summary>
        /// After base.Destroy, the progress cells, position and state are set to null, so members
        /// that read position or state can no longer be used on this object.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            healProgress = null;
            freeProgress = null;
            recoverProgress = null;
            teleportProgress = null;
            deathProgress = null;

            position = null;
            state = null;
        }

        /// <summary>
        /// The Disposed guard makes repeat calls do nothing. Subsystems are released first, then
        /// cells, streams and collections, each passed by ref to its DisposeSafe helper, and
        /// base.Dispose runs last.
        /// </summary>
        public override void Dispose()
        {
            if (Disposed) return;
            PathFinder = null;
            _healActors = null;
            _freeActors = null;

            PlayerProperties.DisposeSafe(ref PlayerProperties);
            PlayerMovement.DisposeSafe(ref PlayerMovement);
            PlayerAbilities.DisposeSafe(ref PlayerAbilities);
            PlayerSkills.DisposeSafe(ref PlayerSkills);
            PlayerItems.DisposeSafe(ref PlayerItems);
            PlayerEffects.DisposeSafe(ref PlayerEffects);
            PlayerStats.DisposeSafe(ref PlayerStats);
            PlayerAI.DisposeSafe(ref PlayerAI);
            PlayerRelay.DisposeSafe(ref PlayerRelay);
            PlayerRecover.DisposeSafe(ref PlayerRecover);
            CamperAnchor.DisposeSafe(ref CamperAnchor);

            activity.DisposeSafe(ref activity);
            state.DisposeSafe(ref state);
            stunned.DisposeSafe(ref stunned);

            _isObservable.DisposeSafe(ref _isObservable);
            _isActive.DisposeSafe(ref _isActive);

            playerDataState.DisposeSafe(ref playerDataState);
            healProgress.DisposeSafe(ref healProgress);
            freeProgress.DisposeSafe(ref freeProgress);
            recoverProgress.DisposeSafe(ref recoverProgress);
            teleportProgress.DisposeSafe(ref teleportProgress);
            deathProgress.DisposeSafe(ref deathProgress);
            position.DisposeSafe(ref position);
            rotation.DisposeSafe(ref rotation);
            fear.DisposeSafe(ref fear);
            recovery.DisposeSafe(ref recovery);
            lastHandledInput.DisposeSafe(ref lastHandledInput);
            gold.DisposeSafe(ref gold);

            _isWounded.DisposeSafe(ref _isWounded);
            _isDead.DisposeSafe(ref _isDead);
            _isEscaped.DisposeSafe(ref _isEscaped);
            _isLocked.DisposeSafe(ref _isLocked);

            SpawnStepStream.DisposeSafe(ref SpawnStepStream);
            screamStream.DisposeSafe(ref screamStream);
            damageStream.DisposeSafe(ref damageStream);
            specialActionStream.DisposeSafe(ref specialActionStream);
            hitStream.DisposeSafe(ref hitStream);
            attackStream.DisposeSafe(ref attackStream);
            speedStream.DisposeSafe(ref speedStream);
            soundStream.DisposeSafe(ref soundStream);
            expStream.DisposeSafe(ref expStream);
            messagesStream.DisposeSafe(ref messagesStream);
            successAttack.DisposeSafe(ref successAttack);
            throwStream.DisposeSafe(ref throwStream);
            SendRate.DisposeSafe(ref SendRate);
            screamInternalStream.DisposeSafe(ref screamInternalStream);
            emotionStream.DisposeSafe(ref emotionStream);

            steps.ClearAndDisposeSafe(ref steps);
            notifications.ClearSafe(ref notifications);

            base.Dispose();
        }

        /// <summary>
        /// Maniacs are never caged. From any other state both progress values go to 1. An already
        /// Locked player only gets death progress set, and an already Dead player only gets
        /// teleport progress set.
        /// </summary>
        public void KillAndPlaceInCage()
        {
            if (playerData.role == Role.Maniac) return;
            if (state.value != PlayerState.Locked )
            {
                this.teleportProgress.value = 1;
            }
            if (state.value != PlayerState.Dead )
            {
                this.deathProgress.value = 1;
            }
        }
    }
}
