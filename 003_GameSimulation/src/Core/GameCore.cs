/*
 * Runs one match on the server: it builds the level from a LevelData and the player list, turns
 * game-object changes into serialized events, and sends them to clients. Start adds all objects
 * and listeners, sends an initial snapshot, and subscribes Step to the game timer. Each tick, Step
 * advances the scheduler and start countdowns, replays buffered client movement and sends state
 * updates in frequency tiers. The public Send*Input methods, keyed by actorNr, feed client input
 * into that movement buffer and into abilities. Rejoin, force-update, disconnect and end-game
 * methods handle the connection lifecycle. In offline simulation the network path is skipped and
 * results go out through streams instead.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using ZergRush;
using GameSimulation.Core.Actions;
using GameSimulation.Utils;
using GameCore.Common.Game;
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Effects;
using GameCore.Common.Game.Items;
using GameCore.Common.Game.Multiplayer;
using GameCore.Common.Game.Stats;
using GameCore.Data;
using GameCore.Data.Info;
using GameCore.Data.MapObjects;
using GameCore.Multiplayer;
using static GameCore.Net.Rest.Server.Game.Types;
using Stat = GameCore.Common.Game.Stats.Stat;
using GameCore.Tools;

namespace GameSimulation.Core
{
	/// <summary>
	/// A level that always reports itself as the server, so it is the one that decides outcomes for
	/// its players.
	/// </summary>
	public class GameCore : global::GameCore.Common.Game.Level
	{
		/// <summary>
		/// These are divisors of the tick counter in Step: MinFrequency data goes every fourth
		/// online tick and MediumFrequency every second one.
		/// </summary>
		public const long MinFrequencySteps = 4;
		public const long MediumFrequencySteps = 2;

		/// <summary>
		/// Set once in the constructor and copied into every PlayerObject's SendRate during Start.
		/// </summary>
		public uint SendRate { get; private set; }
		public LevelSteps LevelSteps { get; protected set; }

		/// <summary>
		/// These are the starting values of the two countdown cells below. Step lowers them each
		/// tick, and while a player's bound startTimer is above zero, move and ability inputs are
		/// ignored.
		/// </summary>
		public const float SurvivorStartTime = 3.0f;
		public const float ManiacStartTime = 5.0f;
		/// <summary>
		/// This is the smallest escape radius around an active exit. An exit whose own distance is
		/// larger uses that value instead.
		/// </summary>
		public const float escapeDistance = 3f;

		/// <summary>
		/// Given to a drop each time DropItem makes it appear in the world.
		/// </summary>
		private const float dropAppearTime = 1f;

		private LevelData level;
		private bool _started;

		/// <summary>
		/// Created only in online mode, after the initial snapshot. It collects the events meant
		/// for all players or for one player and sends the per-tick updates.
		/// </summary>
		private UpdateStatesContext _updateContext;

		/// <summary>
		/// Counts online ticks only, because Step returns before this point in offline simulation.
		/// </summary>
		private long _frameIndex;

		/// <summary>
		/// Kept so Reset can stop the fear loop started in Start.
		/// </summary>
		private Coro _fearCoro;
		/// <summary>
		/// Holds a pending coroutine, ability and target for each player. A missing key or a null
		/// value both mean nothing is pending. SendAbilityCancelEvent and SendUseAbilityInput only
		/// clear existing entries.
		/// </summary>
		private Dictionary<PlayerObject, UniRx.Tuple<Coro, BaseAbility, GameInstance>>
			_autoCancelAbilityCoroutines = new Dictionary<PlayerObject, UniRx.Tuple<Coro, BaseAbility, GameInstance>>();

		/// <summary>
		/// A nonzero target sends the event to that one actor number, and zero sends it to every
		/// actor.
		/// </summary>
		private void BroadcastEvent(byte eventCode, Google.Protobuf.IMessage message = null, byte target = 0)
		{
			if (target > 0)
				GameHost.BroadcastEvent(new List<int> {target}, eventCode, message);
			else if (target == 0) GameHost.BroadcastEvent(eventCode, message);
		}

		public bool Started
		{
			get { return _started; }
		}

		public override bool isServer
		{
			get { return true; }
		}

		/// <summary>
		/// DropItem fires this stream, and each player's PlayerItems.OnDropSpawned listens to it,
		/// subscribed in InitPlayerSkillsAndItems.
		/// </summary>
		private Stream<DropObject> _dropSpawned = new Stream<DropObject>();

		/// <summary>
		/// Fired once at the end of Start, and only in offline simulation.
		/// </summary>
		public EmptyStream LevelReady = new EmptyStream();
		/// <summary>
		/// In offline simulation EndGame pushes the end-of-game message here instead of reporting
		/// results to the host.
		/// </summary>
		public Stream<EndGameMessage> OfflineGameEnded = new Stream<EndGameMessage>();

		public Cell<float> SurvivorStartTimer = new Cell<float>(SurvivorStartTime);

		public Cell<float> ManiacStartTimer = new Cell<float>(ManiacStartTime);

		/// <summary>
		/// Stores only the host and send rate. Init must be called with level data before Start.
		/// </summary>
		public GameCore(IGameHost host, uint sendRate)
		{
			GameHost = host;
			SendRate = sendRate;
		}

		/// <summary>
		/// Start reads the map, spawn points and object lists from this data, and Dispose disposes
		/// it.
		/// </summary>
		public void Init(LevelData level)
		{
			this.level = level;
		}

		/// <summary>
		/// The order of steps matters here. Objects are added before players are set up, InitStates
		/// runs before the snapshot is serialized, and the update context exists before any
		/// listener that queues events on it can fire. _started is set only at the very end.
		/// </summary>
		public void Start(List<PlayerData> users)
		{
			// Disposes a logger left over from an earlier Start, so its streams are not kept when
			// the level starts again.
			if (Logger != null)
			{
				Logger.RemoveAllStreams();
				Logger.Dispose();
				Logger = null;
			}

			var consoleLogStream = new ConsoleLoggerStream(GameHost, 0f);
			consoleLogStream.Scheduler = scheduler;
			consoleLogStream.Settings = LogSettings.Name | LogSettings.Text | LogSettings.FrameProcessingError |
				LogSettings.FrameProcessingTime | LogSettings.FrameStartedProcessing | LogSettings.EasyText |
				LogSettings.HardText;

			Logger = new Logger(consoleLogStream);
			Logger.Disabled = true;

			_mapSize = level.map;

			spawnPoints = level.spawnPoints;

			// Each PlayerData is wrapped in a new PlayerObject and registered as an instance,
			// which fills the players list used by everything below.
			InitObjects(users.ConvertAll(user => new PlayerObject
			{
				playerDataState = {value = user}
			}));

			players.ForEach(player => player.SendRate.value = SendRate);

			// For generators and chests, an amount of zero, or one larger than the list, adds
			// every object. Any other amount adds a spread subset. Chests are split by role so
			// each role's limit applies to its own chests.
			InitObjects(level.generators, generatorsTotal, true);

			var survivorChests = level.chests.Where(val => val.role == Role.Survivor).ToList();
			InitObjects(survivorChests, chestsSurvivorTotal, true);
			var maniacChests = level.chests.Where(val => val.role == Role.Maniac).ToList();
			InitObjects(maniacChests, chestsManiacTotal, true);
			InitObjects(level.doors);
			InitObjects(level.cages);
			InitObjects(level.gates);
			InitObjects(level.exits);

			players.ForEach(InitPlayer);
			players.ForEach(InitPlayerSkillsAndItems);

			// Explosion notices are queued for all players only when online, since _updateContext
			// does not exist offline.
			generators.ForEach(generator =>
			{
				if (!Config.IsOfflineSimulation)
				{
					generator.explodeStream.Listen(notify =>
					{
						var msg = new ExplodeEvent {
							instanceId = generator.instanceId,
							notify = {value = notify}
						};
						_updateContext.AddEventToAll(msg.Serialize());
					}).AddTo(tails);
				}
			});

			// Registers the level itself as an instance, alongside the map objects.
			AddInstance(this);

			// Chests
			chests.ForEach(chest =>
			{
				// Drop
				var drop = new DropObject {
					collected = {value = true},
				};
				
				// Each chest gets its own hidden drop, created already collected. It is added
				// first so it has an instanceId for the chest to refer to.
				AddInstance(drop);

				chest.drop.value = drop.instanceId;

				// Only a change to opened == true matters here. It makes the chest's drop appear
				// at the chest's position.
				chest.opened.ListenUpdates(val =>
				{
					if (!val)
						return;

					DropItem(drop, chest.GetPosition());
				}).AddTo(tails);
			});

			// Doors
			doors.ForEach(door =>
			{
				// When a door breaks, the direction is queued for all players, except in offline
				// simulation.
				door.brokenStream.Listen(direction =>
				{
					if (Config.IsOfflineSimulation)
						return;

					var msg = new DoorBrokenEvent {
						instanceId = door.instanceId,
						direction = {value = direction}
					};

					_updateContext.AddEventToAll(msg.Serialize());
				}).AddTo(tails);
			});

			// Gates
			gates.ForEach(gate =>
			{
				// Opening a gate activates the exit nearest to it, which makes that exit count in
				// the survivors' escape check. First throws if there are no exits.
				gate.opened.ListenUpdates(opened =>
				{
					if (!opened)
						return;

					var exit = exits.OrderBy(val => val.Distance(gate)).First();
					exit.active = true;
				});
			});

			InitStates();

			// Send init state
			if (!Config.IsOfflineSimulation)
			{
				// The full snapshot goes to every actor before the update context is created, so
				// later changes arrive as updates on top of it.
				BroadcastEvent((byte) InternalEventCode.Init, SerializeAll());

				_updateContext = new UpdateStatesContext(players, instances);
				_updateContext.SendUpdateStream.Listen(SendUpdate).AddTo(tails);
			}

			// Distances and visibility between instances are set up with a server-side raycaster.
			InitDistancesAndVisibility(instances, true, new ServerRaycaster());

			
			// In offline simulation the player whose userId matches Config.OfflineUserId becomes
			// the local one. Every player copies its bot flag from its data.
			players.ForEach(pl => {
				if (Config.IsOfflineSimulation && Config.OfflineUserId == pl.playerData.userId)
					pl.isLocal = true;
				pl.IsBot = pl.playerData.isBot; 
			});

			InitAll();

			// LevelSteps
			var maniacPlayerObject = maniacs.FirstMatch();
			// Step tracking follows the first maniac. Its ManiacOnAnyStep output feeds the
			// maniac's BloodRageEffect, which starts with a duration of zero.
			LevelSteps = new LevelSteps(maniacPlayerObject, StepTriggerDistance) {level = this};
			maniacPlayerObject.PlayerEffects.GetEffect<BloodRageEffect>().ManiacOnAnyStep.SetInputCell(LevelSteps
				.ManiacOnAnyStep);
			maniacPlayerObject.PlayerEffects.StartEffect<BloodRageEffect>(0.0f);

			// Each survivor's spawned steps go into LevelSteps. Its CamperAnchor, built from the
			// CamperEffect time and distance, switches that effect on and off.
			foreach (PlayerObject survivor in survivors)
			{
				// LevelSteps
				survivor.SpawnStepStream.Listen(LevelSteps.SpawnStep).AddTo(tails);

				// Survivor Effects
				var camperEffectInfo = survivor.PlayerEffects.GetEffect<CamperEffect>();
				survivor.CamperAnchor = new Anchor(survivor, camperEffectInfo.Time, camperEffectInfo.Distance);
				survivor.PlayerEffects.BindEffect<CamperEffect>(survivor.CamperAnchor.Active).AddTo(tails);
			}

			// Every player, survivor or maniac, gets a StuckedAnchor bound to StuckedEffect in the
			// same way.
			foreach (PlayerObject player in players)
			{
				// Common Player Effects
				var currentPlayer = player;
				var stuckedEffectInfo = currentPlayer.PlayerEffects.GetEffect<StuckedEffect>();
				currentPlayer.StuckedAnchor =
					new Anchor(currentPlayer, stuckedEffectInfo.Time, stuckedEffectInfo.Distance);
				currentPlayer.PlayerEffects.BindEffect<StuckedEffect>(currentPlayer.StuckedAnchor.Active)
					.AddTo(tails);
			}

			// Game tick
			lock (GameTimer.sync)
			{
				// The subscription is made under GameTimer.sync, and Step then runs with the tick
				// delta on every timer tick.
				GameTimer.tickStream.Listen(Step).AddTo(tails);
			}
			// Starts the fear loop, which recomputes survivor fear every 0.2 seconds.
			_fearCoro = scheduler.StartCoroutine(UpdateFear());

			if (!Config.IsOfflineSimulation)
			{
				// Every hit check result is queued for all players with the carrier, ability id,
				// target and hit type.
				LevelAbilities.hitResultCheckStream.Listen((ability, target, hit) =>
				{
					Logger.Log(
						() => "Send HitResultEvent: " + PlayerAbilities.AbilityAndTargetToString(ability, target) + " " +
							hit,
						LogSettings.Text, LogSettings.EasyText, LogSettings.HardText);

					var hitResultEvent = new HitResultEvent {
						instanceId = ability.carrier.instanceId,
						abilityId = {value = ability.ability.id},
						targetId = {value = target.instanceId},
						HitResultType = hit
					};

					_updateContext.AddEventToAll(hitResultEvent.Serialize());
				});

				foreach (var player in players)
				{
					var currentPlayer = player;

					// Abilities
					player.PlayerAbilities.AbilityTriggered.Listen((ability, target, source) =>
					{
						Logger.Log(() => "Send UseAbilityEvent: " + PlayerAbilities.AbilityAndTargetToString(ability, target),
							LogSettings.Text, LogSettings.EasyText, LogSettings.HardText);

						var useAbilityEvent = new UseAbilityEvent {
							instanceId = ability.carrier.instanceId,
							abilityId = {value = ability.ability.id},
							targetId = {value = target.instanceId}
						};

						if (source != null)
							useAbilityEvent.sourceId.value = source.instanceId;

						_updateContext.AddEventToAll(useAbilityEvent.Serialize());
					});

					// Cancels go through SendAbilityCancelEvent, which also clears any pending
					// entry for the player.
					player.PlayerAbilities.AbilityCanceled.Listen((ability, target) =>
					{
						SendAbilityCancelEvent(currentPlayer, ability, target);
					});

					// A finished ability is sent with isDone true. Cancels send false.
					player.PlayerAbilities.AbilityDone.Listen((ability, target) => 
					{
						Logger.Log(() => "Send EndAbilityEvent, done: " + PlayerAbilities.AbilityAndTargetToString(ability, target),
							LogSettings.Text, LogSettings.EasyText, LogSettings.HardText);
						var endAbilityEvent = new EndAbilityEvent {
							instanceId = currentPlayer.instanceId,
							targetId = {value = target.instanceId},
							isDone = {value = true},
							abilityId = {value = ability.ability.id}
						};

						_updateContext.AddEventToAll(endAbilityEvent.Serialize());
					});
				}
			}

			// Pick up items
			dropCollectStream.Listen((player, drop) =>
			{
				// The drop is marked collected only if the player actually accepted it, so a
				// refused drop stays in the world.
				if (!player.Collect(drop)) return;

				drop.collected.value = true;
			});

			foreach (var survivor in survivors)
			{
				// Each survivor starts with FearEffect, whose value UpdateFear keeps writing into
				// survivor.fear.
				survivor.PlayerEffects.StartEffect<FearEffect>(0);
			}

			var playersCount = players.Count;
			// Win and loss listeners are attached only after all other setup, so the end
			// conditions are checked against a fully built level.
			for (var i = 0; i < playersCount; i++)
				InitWinLooseCondition(players[i]);

			if (Config.IsOfflineSimulation)
				LevelReady.Send();

			// Set last, so CheckPlayerCanJoin, TryRejoin, ForceUpdate, Disconnect and ForceEndGame
			// act only after setup has finished.
			_started = true;
		}

		/// <summary>
		/// A null ability or target is sent as id 0. The pending-coroutine entry is cleared only if
		/// the player already has a key, so no new key is ever added here.
		/// </summary>
		private void SendAbilityCancelEvent(PlayerObject player, BaseAbility ability, GameInstance target)
		{
			var endAbilityEvent = new EndAbilityEvent {instanceId = player.instanceId,
				targetId = {value = target != null ? target.instanceId : (short) 0},
				isDone = {value = false},
				abilityId = {value = ability != null ? ability.ability.id : (short) 0}
			};

			_updateContext.AddEventToAll(endAbilityEvent.Serialize());

			if (!_autoCancelAbilityCoroutines.ContainsKey(player)) return;

			_autoCancelAbilityCoroutines[player] = null;
		}

		/// <summary>
		/// Sends a per-actor update message to just that actor.
		/// </summary>
		private void SendUpdate(UpdateStateMessage msg, int actorNr)
		{
			BroadcastEvent((byte) InternalEventCode.Update, msg, (byte) actorNr);
		}

		/// <summary>
		/// Step order: the scheduler runs first, then the start countdowns, then, online only,
		/// movement replay, idle checks and the tiered state send. The countdowns can go below
		/// zero; for example, 0.1 left with a delta of 0.3 gives -0.2, and every check uses &gt; 0.
		/// </summary>
		private void Step(float delta)
		{
			if (Disposing || Disposed)
				return;

			if (scheduler != null)
				scheduler.Update();

			if (timer != null && SurvivorStartTimer != null && ManiacStartTimer != null)
			{
				if (SurvivorStartTimer.value > 0)
					SurvivorStartTimer.value -= delta;
				if (ManiacStartTimer.value > 0)
					ManiacStartTimer.value -= delta;
			}

			// Offline simulation stops here. Movement replay and update sending are online only.
			if (Config.IsOfflineSimulation)
				return;

			for (var i = 0; i < players.Count; i++)
			{
				var player = players[i];
				if (!player.connected.value) continue;

				// This tick's movement budget. For example, speed 5 and delta 0.1 give 0.5 units.
				// With buffered points 0.3 and then 0.4 away, the first is reached (0.2 budget
				// left) and the second is approached by 0.2 and stays in the buffer.
				var distance = player.speed.value * delta;

				var positionBuffer = player.PlayerRelay.PositionBuffer;
				for (var j = 0; j < positionBuffer.Count; j++)
				{
					if (distance <= 0)
						break;

					var movePosition = positionBuffer[j];
					var movement = movePosition.position - player.position.value;
					var movementLength = movement.Length();

					if (movementLength > distance)
					{
						// Not enough distance left this tick: move towards the point and keep it buffered
						var partialMovement = movement * (distance / movementLength);
						player.position.value += partialMovement;
						distance = 0;

						if (partialMovement.Length() >= 0.01f)
						{
							player.rotation.value = (short) partialMovement.Direction();
							player.PlayerMovement.SetRotation(player.rotation.value);
						}
						break;
					}

					distance -= movementLength;
					player.position.value += movement;

					// A delayed ability input is released once the point just reached is the one
					// right before the ability's input id, any later one, or the last point in the
					// buffer. This way the ability starts where the client used it.
					if (player.PlayerRelay.DelayedUseAbilityInput != null && (movePosition.id + 1 ==
						player.PlayerRelay.DelayedUseAbilityInput.Id || movePosition.id > player.PlayerRelay.DelayedUseAbilityInput.Id || positionBuffer.Count == j + 1))
					{
						SendUseAbilityInput(player.playerData.actorNr, player.PlayerRelay.DelayedUseAbilityInput, true);
						player.PlayerRelay.DelayedUseAbilityInput = null;
					}

					// Removing the point and stepping j back keeps the loop on the next buffered
					// point.
					positionBuffer.Remove(movePosition);
					j--;

					// Very short steps, under 0.01 units, do not change rotation, because their
					// direction would be unreliable.
					if (movement.Length() < 0.01f) continue;
					player.rotation.value = (short) movement.Direction();
					player.PlayerMovement.SetRotation(player.rotation.value);
				}

				// Bots never time out. Humans are disconnected after 60 seconds with no move
				// input, since SendMoveInput resets IdleTime.
				if (player.IsBot) continue;

				player.IdleTime += delta;
				if (player.IdleTime >= 60.0f) {
				   	Disconnect(player.playerData.userId);
				}
			}

			// Frame counter drives update tiers: High every tick, Medium every 2nd tick, Min
			// every 4th. Example: frame 4 sends all three, frame 6 sends High and Medium.
			_frameIndex++;

			// High-frequency state goes out on every online tick.
			var flags = StateUpdateFrequency.HighFrequency;

			if (_frameIndex % MediumFrequencySteps == 0)
				flags |= StateUpdateFrequency.MediumFrequency;

			if (_frameIndex % MinFrequencySteps == 0)
				flags |= StateUpdateFrequency.MinFrequency;

			_updateContext.SendUpdates(flags);
		}

		/// <summary>
		/// Any move input from a known player resets the idle timer, even during the start
		/// countdown. Inputs are dropped while the countdown runs.
		/// </summary>
		public void SendMoveInput(int actorNr, MoveInput inputMessage)
		{
			if (Disposed) return;
			if (Disposing) return;

			var player = players.FirstMatch(pl => pl.playerData.actorNr == actorNr);

			if (player == null) return;

			player.IdleTime = 0.0f;

			if (player.startTimer.value > 0)
				return;

			var currentBaseAbility = player.PlayerAbilities.CurrentAbility.value;
			var currentAbilityState = player.PlayerAbilities.CurrentAbilityState.value;
			var wasteDistance = player.position.value.Distance(player.PlayerAbilities.AbilityStartPoint);
			// An ability still in use or awaiting approval is cancelled if the player's current
			// server position has drifted more than 0.75 units from where it started, and the
			// ability allows joystick cancel.
			if (currentBaseAbility != null && wasteDistance > 0.75f && (currentAbilityState == PlayerAbilities.AbilityStates.Using || currentAbilityState == PlayerAbilities.AbilityStates.WaitingForServerApproval) && currentBaseAbility.canBeCanceledFromJoystick) currentBaseAbility.Cancel(false);

			// The client may resend old deltas, so any id at or below lastHandledInput is skipped
			// and each point is buffered only once.
			var buffer = inputMessage.Buffer;
			if (buffer.Count > 0)
			{
				for (int i = 0; i < buffer.Count; i++)
				{
					var delta = buffer[i];
					
					// Drop inputs which already handled
					if (player.lastHandledInput.value >= delta.Id)
						continue;

					player.PlayerRelay.AddPoint(Point.Deserialize(delta), (uint) delta.Id);
					
					player.lastHandledInput.value = (uint) delta.Id;
				}
			}
		}

		/// <summary>
		/// Uses an ability for the given actor. Unless noDelay is set, the ability is held back
		/// while buffered movement with older ids remains, and Step calls back with noDelay true
		/// once that movement is replayed. Only one delayed input is held, so a newer one
		/// overwrites it.
		/// </summary>
		public void SendUseAbilityInput(int actorNr, UseAbilityInput inputMessage, bool noDelay = false)
		{
			if (Disposed) return;
			if (Disposing) return;

			var player = players.FirstMatch(pl => pl.playerData.actorNr == actorNr);

			if (player == null) return;

			var ability = player.PlayerAbilities.GetAbilityById(inputMessage.AbilityId);
			var target = GetTarget(inputMessage.TargetId);
			var source = GetTarget(inputMessage.SourceId);

			if (!noDelay)
			{
				var positionBuffer = player.PlayerRelay.PositionBuffer;
				var count = positionBuffer.Count;
				for (var i = 0; i < count; i++)
				{
					if (positionBuffer[i].id < inputMessage.Id)
					{
						player.PlayerRelay.DelayedUseAbilityInput = inputMessage;
						return;
					}
				}
			}

			// The handled-input id only moves forward here. It is recorded even when the ability
			// is then refused.
			player.lastHandledInput.value = Math.Max(inputMessage.Id, player.lastHandledInput.value);
			
			if (player.startTimer.value > 0) return;

			if (ability == null) return;

			var canTrigger = false;
			// An item ability can start only from a drop that holds an item. The item is placed in
			// ItemSource before its target status is checked, a null status ends the call
			// silently, and without an item canTrigger stays false.
			if (ability is BaseItemAbility)
			{
				var itemAbility = ability as BaseItemAbility;
				var drop = source as DropObject;
				var item = drop != null ? drop.Item : null;
				if (item != null)
				{
					itemAbility.ItemSource.value = item;
					var abilityTargetStatus = itemAbility.GetAbilityTargetStatus(target);
					if (abilityTargetStatus == null)
						return;

					canTrigger = abilityTargetStatus.CanTrigger.value;
				}
			}
			else
			{
				canTrigger = ability.GetAbilityTargetStatus(target).CanTrigger.value;
			}

			// A refused ability is reported only to the player who asked for it.
			if (!canTrigger)
			{
				Logger.Log(() => "Send StartAbilityFailedEvent: carrier \"" + player + "\", " +
					PlayerAbilities.AbilityAndTargetToString(ability, target),
					LogSettings.Text, LogSettings.EasyText, LogSettings.HardText);
				var startAbilityFailedEvent = new StartAbilityFailedEvent {instanceId = player.instanceId};
				_updateContext.AddEventToPlayer(startAbilityFailedEvent.Serialize(), player);
			}

			// If a request is pending, a cancel is sent when the new request fails or names a
			// different ability or target. The pending coroutine is stopped and its slot cleared
			// in every case.
			if (_autoCancelAbilityCoroutines.ContainsKey(player))
			{
				var previous = _autoCancelAbilityCoroutines[player];
				if (previous != null)
				{
					if (!canTrigger || ability != previous.Item2 || target != previous.Item3)
					{
						SendAbilityCancelEvent(player, previous.Item2, previous.Item3);
					}

					scheduler.StopCoroutine(previous.Item1);
					_autoCancelAbilityCoroutines[player] = null;
				}
			}

			// AbilityStartPoint is recorded here and read by SendMoveInput's 0.75-unit cancel
			// check. ItemSource is cleared again after triggering, so it only holds an item during
			// a single use.
			if (canTrigger)
			{
				player.PlayerAbilities.AbilityStartPoint = player.position.value;
				ability.CurrentSource = source;
				ability.Trigger(target);

				var triggeredDrop = source as DropObject;
				var triggeredItem = triggeredDrop != null ? triggeredDrop.Item : null;
				if (triggeredItem != null)
				{
					triggeredItem.Trigger();
				}

				if (ability is BaseItemAbility)
				{
					(ability as BaseItemAbility).ItemSource.value = null;
				}
			}
		}

		/// <summary>
		/// Unlike SendUseAbilityInput, this assigns the input id directly instead of taking the
		/// maximum.
		/// </summary>
		public void SendCancelAbilityInput(int actorNr, CancelAbilityInput inputMessage)
		{
			if (Disposed) return;
			if (Disposing) return;

			var player = players.FirstMatch(pl => pl.playerData.actorNr == actorNr);

			if (player == null) return;

			player.lastHandledInput.value = inputMessage.Id;

			var ability = player.PlayerAbilities.GetAbilityById(inputMessage.AbilityId);
			var target = GetTarget(inputMessage.TargetId);

			// If the cancel matches the running ability and target, that ability is cancelled.
			// Otherwise only the clients are told, so their view of the ability ends.
			if (ability == player.PlayerAbilities.CurrentAbility.value &&
				target == player.PlayerAbilities.CurrentAbilityTarget.value)
			{
				player.PlayerAbilities.CurrentAbility.value.Cancel(false);
			}
			else
			{
				SendAbilityCancelEvent(player, ability, target);
			}
		}

		/// <summary>
		/// Only inactive players may inspect someone. A target id that matches no player clears the
		/// inspected player.
		/// </summary>
		public void SendInspectPlayerInput(int actorNr, InspectPlayerInput inputMessage)
		{
			if (Disposed) return;
			if (Disposing) return;

			var player = players.FirstMatch(pl => pl.playerData.actorNr == actorNr);

			if (player == null) return;

			player.lastHandledInput.value = inputMessage.Id;

			if (player.isActive.value) return;

			var count = players.Count;
			for (int i = 0; i < count; i++)
			{
				if (players[i].instanceId != inputMessage.TargetId)
					continue;

				player.inspectingPlayer.value = players[i];
				return;
			}

			player.inspectingPlayer.value = null;
		}

		/// <summary>
		/// Emotions are sent to all players at once, with no start-countdown check.
		/// </summary>
		public void SendEmotionInput(int actorNr, EmotionInput inputMessage)
		{
			if (Disposed) return;
			if (Disposing) return;

			var player = players.FirstMatch(pl => pl.playerData.actorNr == actorNr);

			if (player == null) return;

			var msg = new EmotionEvent {
				instanceId = player.instanceId,
				emotion = {value = (byte) inputMessage.Emotion}
			};

			_updateContext.AddEventToAll(msg.Serialize());
		}

		private void InitObjects<T>(List<T> list) where T : GameInstance
		{
			list.ForEach(AddInstance);
		}

		/// <summary>
		/// Adds either every object or a chosen subset of amount objects, spread out or picked at
		/// random.
		/// </summary>
		private void InitObjects<T>(List<T> list, int amount, bool spreaded) where T : GameInstance
		{
			if (amount > list.Count || amount == 0)
			{
				InitObjects(list);
				return;
			}

			var randomObjects = spreaded ? SpreadObjects.InitObjectsSpreaded(list, amount) : list.Random(amount);
			InitObjects(randomObjects);
		}

		/// <summary>
		/// Does role-specific setup, places the player on a spawn point, and ends the game for that
		/// player as a loss if they disconnect.
		/// </summary>
		private void InitPlayer(PlayerObject player)
		{
			switch (player.playerData.role)
			{
				case Role.Survivor:
					InitSurvivor(player);
					break;

				case Role.Maniac:
					InitManiac(player);
					break;
			}

			ProcessSpawn(player);
			player.connected.ListenUpdates(val =>
			{
				if (val) return;
				EndGame(player, false, EndGameReason.PlayerLeft, false);
			}).AddTo(tails);
		}

		private void InitSurvivor(PlayerObject player)
		{
			// Bind pushes the current countdown and every later change into this player's own
			// startTimer.
			SurvivorStartTimer.Bind(time =>
			{
				player.startTimer.value = time;
			}).AddTo(player.tails);
			// When the survivor is unlocked, the inspected player goes back to the survivor
			// itself.
			player.isLocked.ListenUpdates(locked =>
			{
				if (locked) return;
				player.inspectingPlayer.value = player;

			}).AddTo(player.tails);
			// Locking removes adrenaline and invisibility. Stunning also moves the survivor into a
			// random unlocked cage, if one exists, and announces the teleport online.
			player.state.ListenUpdates(state =>
			{
				switch (state)
				{
					case PlayerState.Locked: // locked
						player.PlayerEffects.CancelEffect<AdrenalineEffect>();
						player.PlayerEffects.CancelEffect<InvisibilityEffect>();
						break;
					// The first stun only marks the survivor; each later one adds a third of the
					// death progress, so the fourth stun reaches 1 and starts DeadEffect.
					case PlayerState.Stunned: // stuned
						if (player.wasStunned)
							player.deathProgress.value += 1f / 3;
						player.wasStunned = true;

						var freeCage = cages.Where(cage => cage.locked.value == false).Random();
						if (freeCage != null)
						{
							freeCage.Lock(player);

							if (!Config.IsOfflineSimulation)
							{
								var serializable = new TeleportEvent {
									instanceId = player.instanceId,
									cageId = {value = freeCage.instanceId},
								};

								_updateContext.AddEventToAll(serializable.Serialize());
							}
						}
						break;
				}
			});

			if (!Config.IsOfflineSimulation)
			{
				player.screamStream.Listen(scream =>
				{
					var msg = new ScreamEvent {
						instanceId = scream.player.instanceId,
						type = {value = (short) scream.type},
						x = {value = scream.position.SerializeX()},
						y = {value = scream.position.SerializeY()}
					};

					_updateContext.AddEventToAll(msg.Serialize());

					// Return is called only after the scream's fields have been copied into the
					// message.
					scream.Return();
				});
			}

			// Entering a state resets the progress bar that leads out of it, so each attempt
			// starts from zero.
			player.state.ListenUpdates(state =>
			{
				switch (state)
				{
					case PlayerState.Wounded:
						player.healProgress.value = 0.0f;
						break;
					case PlayerState.Stunned:
						player.freeProgress.value = 0.0f;
						break;
					case PlayerState.Locked:
						player.recoverProgress.value = 0.0f;
						player.teleportProgress.value = 0.0f;
						break;
				}
			}).AddTo(tails);

			// The progress bars below act only when they reach 1.0, and each one ends or starts
			// the effect that goes with it.
			player.healProgress.ListenUpdates(val => {
				if (val >= 1.0f) {
					player.PlayerEffects.CancelEffect<WoundedEffect>();
				}
			}).AddTo(tails);

			player.freeProgress.ListenUpdates(val => {
				if (val >= 1.0f) {
					player.PlayerEffects.CancelEffect<LockedEffect>();
				}
			}).AddTo(tails);

			// A finished teleport locks the survivor and ends the stun at the same time.
			player.teleportProgress.ListenUpdates(val => {
				if (val >= 1.0f) {
					player.PlayerEffects.StartEffect<LockedEffect>(0.0f);
					player.PlayerEffects.CancelEffect<StunnedEffect>();
				}
			}).AddTo(tails);

			player.recoverProgress.ListenUpdates(val => {
				if (val >= 1.0f) {
					player.PlayerEffects.CancelEffect<StunnedEffect>();
				}
			}).AddTo(tails);

			player.deathProgress.ListenUpdates(val => {
				if (val >= 1.0f) {
					player.PlayerEffects.StartEffect<DeadEffect>(0);
				}
			}).AddTo(tails);

			// LonelinessEffect is on only while exactly one survivor is active and that survivor
			// is this player. For example, with three active survivors it is off for all of them.
			activeSurvivors
				.Merge(player.isActive, (activeAmount, isActive) => activeAmount == 1 && isActive)
				.Bind(val =>
				{
					if (val)
					{
						player.PlayerEffects.StartEffect<LonelinessEffect>(0);
					}
					else
					{
						player.PlayerEffects.CancelEffect<LonelinessEffect>();
					}
				})
				.AddTo(tails);

			// On every position change, the survivor escapes if it is within range of any active
			// exit. Range is the larger of the exit's distance and escapeDistance.
			player.position.ListenUpdates(val =>
			{
				for (int i = 0; i < exits.Count; i++)
				{
					var exit = exits[i];
					if (exit.active && val.Distance(exit.GetPosition()) <= Math.Max(exit.distance, escapeDistance))
					{
						player.PlayerEffects.StartEffect<EscapedEffect>(0);
						break;
					}
				}
			}).AddTo(tails);
		}

		private void InitManiac(PlayerObject player)
		{
			ManiacStartTimer.Bind(time =>
			{
				player.startTimer.value = time;
			}).AddTo(player.tails);

			// Each hit the maniac lands is processed as its own coroutine on the scheduler.
			player.hitStream.Listen(hitInfo => scheduler.StartCoroutine(HitAction.Process(hitInfo)));

			// Survivors escape if Maniac left
			player.connected.ListenUpdates(val =>
			{
				if (val) return;

				// If the maniac disconnects, every survivor is forced to a win with reason
				// ManiacLeft.
				foreach (var survivor in survivors)
				{
					EndGame(survivor, true, EndGameReason.ManiacLeft, true);
				}
			}).AddTo(tails);
		}

		/// <summary>
		/// Only human players get end conditions. The maniac's game ends 0.5 s after no survivors
		/// are alive, and it wins only if none escaped. A survivor's game ends 0.5 s after escaping
		/// (a win) or dying (a loss).
		/// </summary>
		private void InitWinLooseCondition(PlayerObject player)
		{
			if (player.data.role == Role.Maniac)
			{
				if (!player.playerData.isBot)
				{
					noAlive.ListenUpdates(val =>
					{
						if (val)
						{
							scheduler.StartCoroutine(EndGameCoro(player, escapedSurvivors.value <= 0,
							EndGameReason.NoAliveSurvivors, 0.5f));
						}
					}).AddTo(tails);
				}
			}
			else
			{
				if (!player.playerData.isBot)
				{
					player.isEscaped.ListenUpdates(val =>
					{
						if (val)
							scheduler.StartCoroutine(EndGameCoro(player, true, EndGameReason.Escaped, 0.5f));
					}).AddTo(tails);
					player.isDead.ListenUpdates(val =>
					{
						if (val)
							scheduler.StartCoroutine(EndGameCoro(player, false, EndGameReason.Dead, 0.5f));
					}).AddTo(tails);
				}
			}
		}

		/// <summary>
		/// Skill levels are read from 1 up to skillLevel, and the last item skill found decides the
		/// bonus. The bonus fills slot 0 only if that slot is empty, and other empty slots are
		/// skipped. For example, an item skill worth 2 gives count and free of 2.
		/// </summary>
		private void InitPlayerSkillsAndItems(PlayerObject player)
		{
			var bonusItem = new ItemSlot();

			var skill = Config.Inst.Characters[player.playerData.characterId].skills;
			for (int i = 1; i <= player.playerData.skillLevel; i++)
			{
				var skillData = skill[i];
				if (skillData.type == SkillType.Item)
				{
					var itemData = Config.Inst.GetItemByName(skillData.subType);
					if (itemData != null)
					{
						bonusItem.item = itemData.id;
						bonusItem.count = bonusItem.free = (int) skillData.value;
					}
				}
			}

			for (int i = 0; i < player.playerData.items.Count; i++)
			{
				var slot = player.playerData.items[i];
				if (slot.item == 0 || slot.count == 0)
				{
					if (i > 0 || bonusItem.item == 0) continue;
					slot = bonusItem;
				}

				// Each item is wrapped in a DropObject that is registered as an instance, and the
				// item and drop point to each other.
				var itemProperties = Config.Inst.Items[slot.item];
				var item = ItemFactory.CreateItem(itemProperties, slot.free);
				var drop = new DropObject {
					count = {value = slot.count},
					entity = {value = item}
				};
				item.DropObject = drop;
				AddInstance(drop);
				player.PlayerItems.AddItem(item, i);
			}

			_dropSpawned.Listen(player.PlayerItems.OnDropSpawned).AddTo(player.tails);
		}

		/// <summary>
		/// Places the drop, gives it an appear time, marks it uncollected, and notifies every
		/// player's item handler.
		/// </summary>
		public void DropItem(DropObject drop, Point position)
		{
			drop.position.value = position;
			drop.appearTime.value = dropAppearTime;
			drop.collected.value = false;

			_dropSpawned.Send(drop);
		}

		/// <summary>
		/// Every 0.2 s each survivor's fear is set to (1 - clamp(distance / 50, 0, 1)) times the
		/// maniac's fear multiplier. For example, distance 20 gives 0.6 times the multiplier, and
		/// 50 or more gives 0. The loop always uses maniacs[0].
		/// </summary>
		private IEnumerator UpdateFear()
		{
			while (true)
			{
				var maniac = maniacs[0];

				for (int i = 0, count = survivors.Count; i < count; i++)
				{
					var survivor = survivors[i];
					var lerp = survivor.Distance(maniac) / 50f;
					lerp = lerp > 1 ? 1 : lerp < 0 ? 0 : lerp;
					survivor.fear.value = (1f - lerp) * maniac.PlayerProperties.fearMultiplier.value;
				}

				yield return WaitForSecondsCoro.Wait(.2f);
			}
		}

		/// <summary>
		/// Clears the level, scheduler, timer and subscriptions, then stops the fear coroutine.
		/// </summary>
		public void Reset()
		{
			ClearLevel();

			scheduler.Clear();
			timer.Reset();

			tails.Dispose();

			scheduler.StopCoroutine(_fearCoro);
		}

		/// <summary>
		/// Before the match starts anyone may join. After that, only a known userId whose game has
		/// not ended may join.
		/// </summary>
		public bool CheckPlayerCanJoin(long userId)
		{
			if (!Started)
				return true;

			var player = players.FirstMatch(pl => pl.playerData.userId == userId);

			return player != null && !player.IsEnded;
		}

		/// <summary>
		/// Resends the full snapshot to the returning actor, then adds a UseAbilityEvent for every
		/// progress ability in use. The actor's own event is marked with reconnect.
		/// lastHandledInput goes back to 0, so the client's input ids are accepted again from the
		/// start.
		/// </summary>
		public void TryRejoin(int actorNr)
		{
			if (!Started)
				return;

			var player = players.FirstMatch(pl => pl.playerData.actorNr == actorNr);

			if (player == null) return;

			player.lastHandledInput.value = 0;

			// Initial, rejoin state
			BroadcastEvent((byte) InternalEventCode.Init, SerializeAll(), (byte) actorNr);

			UpdateStateMessage msg = null;
			var playerCount = players.Count;
			for (var i = 0; i < playerCount; i++)
			{
				var curPlayer = players[i];
				var currentAbility = curPlayer.PlayerAbilities.CurrentAbility.value;
				if (currentAbility != null && currentAbility is BaseProgressAbility)
				{
					var useAbilityEvent = new UseAbilityEvent
					{
						instanceId = curPlayer.instanceId,
						abilityId = { value = currentAbility.ability.id },
						targetId = { value = currentAbility.CurrentTargetStatus.value.Target.instanceId },
					};

					if (player == curPlayer)
						useAbilityEvent.reconnect.value = 1;

					if (msg == null)
					{
						msg = new UpdateStateMessage();
						// The replayed events carry the update context's current id, so they line
						// up with the regular update sequence.
						msg.Id = (uint) _updateContext.UpdateId;
					}

					msg.Events.Add(useAbilityEvent.Serialize());
				}
			}

			if (msg != null)
				BroadcastEvent((byte) InternalEventCode.Update, msg, (byte) actorNr);
		}

		/// <summary>
		/// Forces a MinFrequency state update for one actor, then replays running progress
		/// abilities the same way TryRejoin does.
		/// </summary>
		public void ForceUpdate(int actorNr)
		{
			if (!Started)
				return;

			var player = players.FirstMatch(pl => pl.playerData.actorNr == actorNr);

			if (player == null) return;

			_updateContext.SendForceUpdate(player, StateUpdateFrequency.MinFrequency);

			UpdateStateMessage msg = null;
			var playerCount = players.Count;
			for (var i = 0; i < playerCount; i++)
			{
				var curPlayer = players[i];
				var currentAbility = curPlayer.PlayerAbilities.CurrentAbility.value;
				if (currentAbility != null && currentAbility is BaseProgressAbility)
				{
					var useAbilityEvent = new UseAbilityEvent
					{
						instanceId = curPlayer.instanceId,
						abilityId = { value = currentAbility.ability.id },
						targetId = { value = currentAbility.CurrentTargetStatus.value.Target.instanceId },
					};

					if (player == curPlayer)
						useAbilityEvent.reconnect.value = 1;

					if (msg == null)
					{
						msg = new UpdateStateMessage();
						msg.Id = (uint) _updateContext.UpdateId;
					}

					msg.Events.Add(useAbilityEvent.Serialize());
				}
			}

			if (msg != null)
				BroadcastEvent((byte) InternalEventCode.Update, msg, (byte) actorNr);
		}

		/// <summary>
		/// Players who are already dead or escaped stay connected. For anyone else, clearing
		/// connected triggers InitPlayer's PlayerLeft ending, and for the maniac it also ends the
		/// game for the survivors.
		/// </summary>
		public void Disconnect(long userId)
		{
			if (!Started)
				return;

			var player = players.FirstMatch(pl => pl.playerData.userId == userId);

			if (player == null) return;
			
			if (player.state.value == PlayerState.Dead || player.state.value == PlayerState.Escaped)
				return;

			player.connected.value = false;
		}

		/// <summary>
		/// Ends the game for an actor as a loss with reason PlayerLeft, the same way a disconnect
		/// does.
		/// </summary>
		public void ForceEndGame(int actorNr)
		{
			if (!Started)
				return;

			var player = players.FirstMatch(pl => pl.playerData.actorNr == actorNr);

			if (player == null) return;

			EndGame(player, false, EndGameReason.PlayerLeft, false);
		}

		/// <summary>
		/// Waits the given number of seconds on the scheduler before ending the game, giving
		/// effects time to play out.
		/// </summary>
		private IEnumerator EndGameCoro(PlayerObject player, bool win, EndGameReason reason,
			float time, bool force = false)
		{
			yield return WaitForSecondsCoro.Wait(time);

			EndGame(player, win, reason, force);
		}

		/// <summary>
		/// Bots and players whose game already ended are ignored, so each human gets at most one
		/// result. Time converts stopwatch milliseconds to whole seconds, for example 95400 ms to
		/// 95. Online, the end message goes to the player only after the host confirms the match
		/// results.
		/// </summary>
		private void EndGame(PlayerObject player, bool win, EndGameReason reason, bool force = false)
		{
			if (player.playerData.isBot) return;
			if (player.IsEnded) return;

			player.PlayerMovement.Stop();

			player.IsEnded = true;

			player.PlayerStats.EndGame(win);

			var msg = new EndGameMessage {
				Win = win,
				Reason = (int)reason,
				Time = (int) (timer.stopwatchTimeFromStart * 0.001f)
			};
			foreach (KeyValuePair<PlayerStat, Stat> statData in player.PlayerStats)
			{
				msg.Stats.Add((int) statData.Key, new EndGameMessage.Types.Stat
				{
					Exp = (int)System.Math.Floor(statData.Value.exp),
					Gold = statData.Value.gold
				});
			}

			if (Config.IsOfflineSimulation)
			{
				OfflineGameEnded.Send(msg);
			}
			else
			{
				var resultMsg = new Result.Types.MatchResult
				{
					UserId = player.playerData.userId,
					CharId = player.playerData.characterId,
					Win = win,
					Gold = player.PlayerStats.GetGoldReward(),
					Force = force,
					Quit = reason == EndGameReason.PlayerLeft
				};
				foreach (KeyValuePair<PlayerStat, Stat> statData in player.PlayerStats)
				{
					resultMsg.Stats.Add((int) statData.Key, (int) Math.Floor(statData.Value.exp));
				}

				Action onSuccess = () =>
				{
					if (player.playerData != null)
					{
						BroadcastEvent((byte) InternalEventCode.EndGameMessage, msg, (byte) player.playerData.actorNr);
					}
				};

				GameHost.SendMatchResults(new List<Result.Types.MatchResult> {resultMsg}, onSuccess);
			}
		}

		/// <summary>
		/// Survivors take survivor spawn points, and any other role takes maniac spawn points. The
		/// chosen point is flagged with ignore before the player is placed on it.
		/// </summary>
		private void ProcessSpawn(PlayerObject player)
		{
			var spawn = GetRandomSpawnPoint(player.playerData.role == Role.Survivor
				? SpawnType.Survivor
				: SpawnType.Maniac, true);

			spawn.ignore = true;

			player.position.value = spawn.position;
		}

		/// <summary>
		/// Does nothing if already disposed. Otherwise it releases the level data, cells,
		/// subscriptions, streams, step tracker and pending-coroutine table, then hands over to the
		/// base class.
		/// </summary>
		public override void Dispose()
		{
			if (Disposed)
				return;

			if (level != null)
			{
				level.Dispose();
				level = null;
			}

			ManiacStartTimer.DisposeSafe(ref ManiacStartTimer);
			SurvivorStartTimer.DisposeSafe(ref SurvivorStartTimer);

			tails.Dispose();
			tails = null;

			_dropSpawned.DisposeSafe(ref _dropSpawned);

			LevelReady.DisposeSafe(ref LevelReady);
			OfflineGameEnded.DisposeSafe(ref OfflineGameEnded);

			if (LevelSteps != null)
			{
				LevelSteps.Dispose();
				LevelSteps = null;
			}

			_autoCancelAbilityCoroutines.ClearSafe(ref _autoCancelAbilityCoroutines);
			_fearCoro = null;

			base.Dispose();
		}
	}
}
