/*
 * Builds, runs and tears down the client-side view of a match around the static `level`. `PreInit`
 * creates the Level with its loggers. `Output` then dispatches game actions: Start deserializes
 * the match and calls `Init`. `Init` binds scene prefabs to level objects by uniqueId, creates a
 * controller per player, and collects notification and UI subscriptions in `tails`. While `inited`
 * is set, `Update` drives the game timer and scheduler, and a coroutine refreshes footstep
 * visibility. End runs `EndLevel`, which shows rewards and disconnects, and `Reset` destroys
 * everything created for the match.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using GameCore.Common;
using GameCore.Common.AudioSystem;
using GameCore.Common.Game;
using GameCore.Common.Game.Controller;
using GameCore.Common.Game.Effects;
using GameCore.Common.Game.Items;
using GameCore.Common.Game.Movement;
using GameCore.Common.Game.Objects;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Multiplayer;
using GameCore.Tools;
using GameCore.UI.Common;
using GameCore.UI.Lobby;
using GameCore.UI.Map;
using GameCore.UI.Map.Minimap;
using GameCore.UI.Prefab;
using GameCore.UI.Rewards;
using GameSimulation.Utils;
using UniRx;
using UnityEngine;
using Random = System.Random;

public class LevelController : MonoBehaviour
{
    /// <summary>
    /// Flush period in seconds for the console logger created in `PreInit`; the file logger is
    /// given its own period of 5 seconds.
    /// </summary>
    public const float consoleLogFlushPeriod = 0.2f;
    /// <summary>
    /// The current match shared with other code; replaced by `PreInit`, replaced again by `Init`
    /// only in offline simulation, and disposed but not set to null by `Reset`.
    /// </summary>
    public static Level level;
    /// <summary>
    /// Set by `SpawnPlayer` for the player whose userId matches the profile and cleared by `Reset`;
    /// `Update` and `UpdateVisibility` stop doing work while it is null.
    /// </summary>
    public static PlayerObject me;
    /// <summary>
    /// Assigned in `CreateCharController` when the player's role is Maniac, and returned by
    /// `GetNearestManiac` whatever position is asked about.
    /// </summary>
    public MoveController ManiacMoveController;
    /// <summary>
    /// Every controller created in this match, searched linearly by `GetMoveController` and cleared
    /// by `Reset`.
    /// </summary>
    public static List<MoveController> listOfChars = new List<MoveController>();
    /// <summary>
    /// Holds the last End message; `Reset` does not clear it.
    /// </summary>
    public static EndGameMessage gameResult;

    /// <summary>
    /// True from the Start action until the prepare-to-start screen invokes the callback passed to
    /// it.
    /// </summary>
    public Cell<bool> preparingToStart = new Cell<bool>();

    private static LevelController instanceValue;

    public static LevelController instance
    {
        get {
            // The lookup under the root object "/Map" runs only while no instance is cached; after
            // the first non-null result the cached component is returned.
            if (instanceValue == null) {
                instanceValue = GameObject.Find("/Map").GetComponentInChildren<LevelController>();
            }

            return instanceValue;
        }
    }

    public Material emptyMaterial;
    public Shader mobileDiffuse;
    public Shader mobileDiffuseAlpha;
    public LevelBehaviour levelData;
    public CameraController cameraController;
    public MoveController characterController;
    public Transform container;
    [SerializeField] private ClientRaycaster _raycaster;

    /// <summary>
    /// Keys are the player objects; `Reset` casts each key back to `PlayerObject` when removing
    /// characters.
    /// </summary>
    public Dictionary<GameInstance, MoveController> characters =
        new Dictionary<GameInstance, MoveController>();

    /// <summary>
    /// Filled once per drop by `InitDrops`; `Update` removes entries whose view reports
    /// `destroyed`.
    /// </summary>
    public Dictionary<GameInstance, DropView> drops = new Dictionary<GameInstance, DropView>();
    /// <summary>
    /// Objects destroyed together by `Reset`; `RemoveCharacter` takes its object out first so it is
    /// not destroyed twice.
    /// </summary>
    public List<GameObject> toDestroy = new List<GameObject>();
    public int VisibleCharacterLayer;
    public int InvisibleCharacterLayer;
    /// <summary>
    /// Suppresses the item-found message for slot contents that arrive before the first Update
    /// action; cleared at the start of every `Init`.
    /// </summary>
    private bool _firstUpdateHasReceived = false;

    [System.NonSerialized] public Stream<Step> steps = new Stream<Step>();
    /// <summary>
    /// Subscriptions made during `Init` and `InitCharacter`, all disposed at the end of `Reset`.
    /// </summary>
    private ConnectionCollector tails = new ConnectionCollector();
    public bool inited = false;
    /// <summary>
    /// Signalled when the application quits or is paused; resuming sends nothing.
    /// </summary>
    private EmptyStream writeLog = new EmptyStream();

    private void OnApplicationPause(bool pause)
    {
        if (pause) {
            writeLog.Send();
        }
    }

    private void OnApplicationQuit()
    {
        writeLog.Send();
    }

    /// <summary>
    /// Must run before the Start action, because Start deserializes into the `level` created here;
    /// both log writers are driven by that level's scheduler.
    /// </summary>
    public void PreInit()
    {
        level = new Level();
        level.GameHost = new GameHost();
        var consoleLogger = new ConsoleLoggerStream(new ClientConsole(), consoleLogFlushPeriod) {
            Scheduler = level.scheduler
        };
        var fileLogger = new FileLoggerStream(Path.Combine(Application.persistentDataPath, "log.txt"), 5f) {
            Scheduler = level.scheduler
        };

        level.Logger = new GameSimulation.Utils.Logger(consoleLogger, fileLogger);
        // The logger starts disabled, so nothing is written until something turns it on.
        level.Logger.Disabled = true;
        level.InitStates();
        isForceQuit = false;
    }
    ConnectionCollector _connections = new ConnectionCollector();
    /// <summary>
    /// `parameters[0]` is cast by action: Start expects a `StartGameMessage`, End an
    /// `EndGameMessage`; Update and Quit ignore the parameters.
    /// </summary>
    public void Output(ActionManager.GameAction action, params object[] parameters)
    {
        switch (action) {
            case ActionManager.GameAction.Start: {
                level.Deserialize((StartGameMessage)parameters[0]);
                // `Init` must precede the prepare screen because `me`, whose role picks the screen
                // variant, is only set during `Init`.
                Init();
                preparingToStart.value = true;
                UIPrepareToStart.instance.InitScreen(me.playerData.role == Role.Maniac, () => preparingToStart.value = false);
                break;
            }
            case ActionManager.GameAction.Update: {
                _firstUpdateHasReceived = true;
                break;
            }
            case ActionManager.GameAction.End: {
                gameResult = (EndGameMessage)parameters[0];
                // `StartCoroutine` runs `EndLevel` up to its first yield right away, so the check
                // of `isForceQuit` inside it still sees the value from before the reset on the
                // next line; a Quit followed by End therefore waits the extra 2 seconds.
                StartCoroutine(EndLevel(gameResult.Win));
                isForceQuit = false;
                break;
            }
            case ActionManager.GameAction.Quit: {
                // Quit only ends the game and sets the flag; sounds, rewards and disconnection
                // come from a later End action.
                MultiplayerCarrier.instance.EndGame();
                isForceQuit = true;
                break;
            }
        }
    }

    private bool isForceQuit;

    /// <summary>
    /// `serverLevel` is used only in offline simulation; otherwise the level deserialized by Start
    /// is kept.
    /// </summary>
    public void Init(Level serverLevel = null)
    {
        UILoadingScreen.instance.Hide();
        if (Config.IsOfflineSimulation && serverLevel != null) {
            level = serverLevel;
        }

        // These static movement hooks are replaced on every `Init`, so all player movement uses
        // the validator and pathfinder set here.
        PlayerMovement.movementValidator = new CharacterControllerMovementValidator();
        PlayerMovement.pathfinder = new AStarPathfinder();
        _raycaster.level = level;
        LevelVisibility.Raycaster = _raycaster;

        _firstUpdateHasReceived = false;
        
        // Spawn points are read from the scene each time, so they reflect whatever SpawnPoint
        // components are loaded now.
        level.spawnPoints = FindObjectsOfType<SpawnPoint>().Select(val => val.spawnData).ToList();
        
        level.players.ForEach(player => {
            player.isLocal = player.playerData.userId == Profile.Inst.value.UserId.value;
            SpawnPlayer(player);
        });
        level.doors.ForEach(door => {
            // Each scene prefab is found by the object's uniqueId in that controller type's static
            // collection; a null entry leaves the level object without a view or status bar.
            var doorPrefab = DoorController.doors[door.uniqueId];
            if (doorPrefab == null) return;

            doorPrefab.door = door;
            PlayerStatusbarManager.inst.InitTarget(door, doorPrefab.spawnPoint.gameObject);
        });
        level.gates.ForEach(gate => {
            var gatePrefab = GateController.gates[gate.uniqueId];
            if (gatePrefab == null) return;

            gatePrefab.gate = gate;
            gatePrefab.DisableWalkability();
            PlayerStatusbarManager.inst.InitTarget(gate, gatePrefab.spawnPoint.gameObject);
            gate.openStartStream.Listen(() => {
                var notification = new MinimapNotification {
                    minimapEvent = MinimapEvent.Gate,
                    target = gate,
                    position = gate.Position.value,
                    text = "Выжившие открывают ворота"
                };
                level.SendNotification(notification);
            }, Priority.NotEmpty);
        });
        level.chests.ForEach(chest => {
            var chestPrefab = ChestController.chests[chest.uniqueId];
            if (chestPrefab == null) return;

            chestPrefab.chest = chest;
            chestPrefab.DisableWalkability();
            PlayerStatusbarManager.inst.InitTarget(chest, chestPrefab.gameObject);
        });
        level.generators.ForEach(generator => {
            var generatorPrefab = GeneratorController.generators[generator.uniqueId];
            if (generatorPrefab == null) return;

            generatorPrefab.generator = generator;
            generatorPrefab.DisableWalkability();
            PlayerStatusbarManager.inst.InitTarget(generator, generatorPrefab.gameObject);
            generator.explodeStream.Listen(notify => {
                // The explode stream carries a flag, and a false value produces no minimap
                // notification.
                if (!notify) return;
                var notification = new MinimapNotification {
                    minimapEvent = MinimapEvent.Explode,
                    target = generator,
                    position = generator.Position.value,
                    text = "Генератор взорвался"
                };
                level.SendNotification(notification);
            }, Priority.NotEmpty);
        });
        level.cages.ForEach(cage => {
            var cagePrefab = CageController.cages[cage.uniqueId];
            if (cagePrefab == null) return;

            cagePrefab.cage = cage;
            cagePrefab.DisableWalkability();
        });

        level.exits.ForEach(exit => {
            var exitPrefab = ExitController.exits[exit.uniqueId];
            if (exitPrefab == null) return;

            exitPrefab.exit = exit;
        });

        level.drops.ForEach(drop => {
            // True hides the drop's view; false starts `DropItem` to place and show it. Both rely
            // on `drops[drop]`, which `InitDrops` fills later in this method.
            drop.collected.ListenUpdates(val => {
                    if (val) {
                        var dropPrefab = drops[drop];
                        ReactiveUI.SetActiveSafe(dropPrefab, false);
                    } else {
                        StartCoroutine(DropItem(drop));
                    }
                }, Priority.NotEmpty)
                .AddTo(tails);
        });

        level.survivors.ForEach(player => {
            var thisPlayer = player;
            player.screamStream.Listen(scream => {
                    var notification = scream.notification;
                    if (notification != null) {
                        level.SendNotification(notification);
                    }

                    if (player == me) {
                        if (scream.type == ScreamType.Fear) {
                            UIMapTopLine.inst.SetInfo("[A5A5A5FF]Вы кричите от страха", 3);
                        } else {
                            UIMapTopLine.inst.SetInfo("[A5A5A5FF]Вы кричите от боли", 3);
                        }
                    }

                    // `scream.Return()` comes last, after the notification, the local top-line
                    // message and the forward to `screamInternalStream` have all used the scream.
                    thisPlayer.screamInternalStream.Send(scream);
                    scream.Return();
                }, Priority.NotEmpty)
                .AddTo(tails);
        });
        GameCore.Common.StateMachine.State = GameCore.Common.StateMachine.GameState.Game;
        // In offline simulation distances, visibility and `InitAll` are skipped here, matching
        // `Update`, which also skips the scheduler in that mode.
        if (!Config.IsOfflineSimulation) {
            level.InitDistancesAndVisibility(level.instances, false, _raycaster);
            level.InitAll();
        }

        // Every controller is made ready and registered with the emotion controller before
        // `BindPlayers` runs, so the binding sees all players.
        foreach (var ch in characters) {
            ch.Value.Ready();
            EmotionController.Inst.AddPlayer(ch.Value);
        }

        EmotionController.Inst.BindPlayers();
        EmotionController.Inst.SetActive(me.playerData.role == Role.Survivor);

        UIMap.inst.Set(me.playerData.role);
        PlayerStatusbarManager.inst.InitPlayer(me);
        UIMinimap.instance.Init(me);

        // Runs after the drop listeners above, so views exist before a collected change needs
        // `drops[drop]`.
        InitDrops(level.drops);
        
        // `inited` is set before the coroutine starts because its loop condition tests it.
        inited = true;
        StartCoroutine(UpdateVisibility());
    }

    void SpawnPlayer(PlayerObject player)
    {
        if (player.isLocal) {
            me = player;
            // The local player's skill level and daily gold come from the stored profile, not from
            // the start message.
            me.playerData.skillLevel = Profile.Inst.value.Characters.Get(me.playerData.characterId).SkillLevel.value;
            me.playerData.dailyGold = Profile.Inst.value.DailyGold;
            InitCharacter(player);
        } else {
            // Remote players go through `CreateCharacter`, which skips players that already have a
            // controller; only the local player gets the camera and UI subscriptions of
            // `InitCharacter`.
            CreateCharacter(player);
        }
    }

    IEnumerator EndLevel(bool win)
    {
        AudioManager.Play(win ? "Jingle_Win_00" : "Laugh_Evil_00");

        // True only when a Quit action arrived before this End, giving a 2-second delay before the
        // rewards screen.
        if (isForceQuit) {
            yield return new WaitForSeconds(2);
        }

        UIRewards.instance.Init();
        UIDialogs.inst.ForcedFinish();
        UIMap.inst.TweenReloadAnimation();
        ReactiveUI.SetActiveSafe(UIMap.inst.blockerUI, false);

        // Rewards and UI changes come first, then a quarter-second pause, then the disconnect.
        yield return new WaitForSeconds(0.25f);
        MultiplayerCarrier.instance.Disconnect();
    }

    public void Reset()
    {
        // The game state is destroyed on every call; the remaining teardown runs only after a
        // completed `Init`.
        GameCore.Common.StateMachine.Instance.DestroyGame();
        if (!inited) return;

        inited = false;
        cameraController.Reset();
        UIMinimap.ClearNotifications();
        UIMinimap.instance.Reset();
        listOfChars.Clear();
        // Each call removes one entry from `characters`, so the loop ends once every controller's
        // object has been destroyed.
        while (characters.Count > 0) {
            RemoveCharacter((PlayerObject) characters.Keys.First(), false);
        }

        me = null;
        level.Dispose();
        levelData.steps.Clear();
        EmotionController.Inst.Clear();
        toDestroy.ForEach(Destroy);
        toDestroy.Clear();
        
        PlayerStatusbarManager.inst.Reset();
        if (characterController != null) {
            // `Destroy` here is given the component, not its GameObject.
            Destroy(characterController);
        }
        
        tails.Dispose();
    }

    private void InitCharacter(PlayerObject playerObject)
    {
        CreateCharController(playerObject);
        // `CreateCharController` has just stored the controller under this player, so the lookup
        // finds it.
        characterController = characters[playerObject];

        // The camera snaps back to the own character whenever the state returns to Normal or
        // Wounded, after spectating another player.
        characterController.playerObject.state.Bind(state => {
                switch (state) {
                    case PlayerState.Normal:
                    case PlayerState.Wounded:
                        cameraController.ShowPlayer(characterController);
                        break;
                }
            }, Priority.NotEmpty)
            .AddTo(characterController.tails);

        var cameraOpacity = characterController.gameObject.AddComponent<CameraOpacity>();
        cameraController.ShowPlayer(characterController);

        // Steps added to the local player are turned into step visuals by the level's step
        // manager.
        playerObject.steps.addStream.Listen(steps => levelData.steps.CreateStep(steps), Priority.NotEmpty)
            .AddTo(tails);

        // The maniac sees miss and critical results of its own attacks; a survivor sees them for
        // attacks received, with the highlight flag reversed.
        if (me.playerData.role == Role.Maniac) {
            playerObject.successAttack.Listen(hit => {
                    switch (hit) {
                        case HitResultTypes.MissRange:
                        case HitResultTypes.MissDodge:
                            UIMapNumericAnimationHit.inst.Init("Промах");
                            break;
                        case HitResultTypes.SuccessCritical:
                            UIMapNumericAnimationHit.inst.Init("Крит", true);
                            break;
                    }
                }, Priority.NotEmpty)
                .AddTo(tails);

            // Footsteps close to the maniac spawn (within 7.5 units) or made under adrenaline are
            // never shown. The maniac sees every player's steps, normal or wounded, for as long as
            // their steps property lasts.
            steps.Listen(step => {
                    if (step.position.Distance(level.maniacSpawn.position) < Level.noStepsDistance) return;
                    if (step.player.state.value != PlayerState.Normal &&
                        step.player.state.value != PlayerState.Wounded) return;
                    if (step.player.PlayerEffects.GetEffect<AdrenalineEffect>().active.value) return;

                    // The player's steps property replaces the step's duration; a value of zero or
                    // less drops the step.
                    step.time = step.player.PlayerProperties.steps.value;
                    if (step.time <= 0) return;
                    playerObject.AddStep(step);
                }, Priority.NotEmpty)
                .AddTo(tails);
        } else {
            me.isEscaped.ListenUpdates(val => {
                    if (val) UIMap.inst.TweenLight(2);
                }, Priority.NotEmpty)
                .AddTo(tails);

            playerObject.attackedStream.Listen(hit => {
                    switch (hit) {
                        case HitResultTypes.MissRange:
                        case HitResultTypes.MissDodge:
                            UIMapNumericAnimationHit.inst.Init("Промах", true);
                            break;
                        case HitResultTypes.SuccessCritical:
                            UIMapNumericAnimationHit.inst.Init("Крит");
                            break;
                    }
                }, Priority.NotEmpty)
                .AddTo(tails);

            steps.Listen(step => {
                    if (step.position.Distance(level.maniacSpawn.position) < Level.noStepsDistance) return;
                    // Unlike the maniac branch, this checks the state stored on the step rather
                    // than the player's current state, and keeps only the local player's own
                    // steps.
                    if (step.state != PlayerState.Normal && step.state != PlayerState.Wounded) return;
                    if (step.player.PlayerEffects.GetEffect<AdrenalineEffect>().active.value) return;
                    if (playerObject != step.player) return;

                    // Duration is clamped to 0..2.5; a steps property of 4 gives 2.5, and 0 makes
                    // the next line drop the step.
                    step.time = Mathf.Clamp(step.player.PlayerProperties.steps.value, 0, 2.5f);
                    if (step.time <= 0) return;
                    playerObject.AddStep(step);
                }, Priority.NotEmpty)
                .AddTo(tails);
        }

        playerObject.messagesStream.Listen(UIDialogs.AddMessageToList, Priority.NotEmpty)
            .AddTo(tails);

        // Applies effects the player already has, since effect changes after this point are not
        // seen by this loop.
        foreach (var effect in playerObject.PlayerEffects) {
            characterController.CheckEffect(effect);
        }

        // The message reports the difference between old and new gold: going from 10 to 25 shows
        // 15.
        playerObject.gold.BindHistoric((previous, next) => {
                var sub = next - previous;
                UIMapTopLine.inst.SetInfo($"[A5A5A5FF]Найдено [-]{sub} золота[A5A5A5FF]", 3f);
            }, Priority.NotEmpty)
            .AddTo(playerObject.tails);

        playerObject.expStream.Listen(exp => {
            UIMapNumericAnimationExp.inst.Init(exp);
        }, Priority.NotEmpty).AddTo(tails);
        
        //Краткая инфа о предметах
        foreach (var slot in playerObject.PlayerItems.slots) {
            // These slot subscriptions are not added to any collector.
            slot.ListenUpdates(
                item => {
                    if (!_firstUpdateHasReceived) return;
                    if (item != null && item.item != null) {
                        UIMapTopLine.inst.SetInfo("[A5A5A5FF]Найден предмет \"[-]" + item.item.title + "[A5A5A5FF]\"", 3f);
                    }
                },
                Priority.NotEmpty
            );
        }
        
    }

    /// <summary>
    /// Linear search by instance id; returns null when no controller matches.
    /// </summary>
    public static MoveController GetMoveController(short instanceId)
    {
        for (int i = 0, n = listOfChars.Count; i < n; i++) {
            if (listOfChars[i].playerObject.instanceId == instanceId) return listOfChars[i];
        }

        return null;
    }

    private void CreateCharController(PlayerObject playerObject)
    {
        playerObject.level = level;
        var gameObj = new GameObject(playerObject.playerData.username);
        gameObj.transform.SetParent(container);
        toDestroy.Add(gameObj);

        // The second argument is true only for the local player's controller.
        MoveController controller = MoveControllerFactory.Create(gameObj, playerObject == me);

        List<CharacterViewTypes> characterViewTypes = null;
        // The maniac controller also gets one view type per survivor, in `level.players` order,
        // duplicates included.
        if (playerObject.data.role == Role.Maniac) {
            ManiacMoveController = controller;
            characterViewTypes = new List<CharacterViewTypes>();
            for (int i = 0, n = level.players.Count; i < n; i++) {
                var survPlayer = level.players[i];
                if (survPlayer.data.role != Role.Survivor) continue;
                characterViewTypes.Add(survPlayer.data.prefabTag.ToCharacterViewType());
            }
        }

        controller.Init(playerObject, playerObject.data.prefabTag.ToCharacterViewType(), characterViewTypes);

        characters[playerObject] = controller;
        // With the astral-body setting on, a separate debug object follows the same player and is
        // destroyed with the match.
        if (SettingsController.instance.showAstralBody) {
            var debugObj = new GameObject(playerObject.playerData.username + "-debug");
            ReactiveUI.SetActiveSafe(debugObj, true);
            toDestroy.Add(debugObj);
            var debugController = debugObj.AddComponent<DebugMoveController>();
            debugController.Init(playerObject);
        }

        listOfChars.Add(controller);

        controller.playerObject.state.Bind(state => {
                if (state == PlayerState.Locked) {
                    // The caught message differs depending on whether the camera is currently
                    // showing this controller.
                    if (cameraController.currentPlayer != controller) {
                        UIDialogs.AddMessageToList("[F43D3DFF]Маньяк поймал " + controller.playerData.username);
                    } else {
                        UIDialogs.AddMessageToList("[F43D3DFF]Маньяк поймал вас.\nЖдите помощи.");
                    }
                }
            },
            Priority.NotEmpty
        ).AddTo(controller.tails);

        if (playerObject.data.role == Role.Maniac) {
            playerObject.PlayerEffects.HolyWaterEffect.active.ListenUpdates(val => {
                        HolyWaterFireEffect.SetEffectState(controller, val);
                    }, Priority.NotEmpty)
                .AddTo(playerObject.tails);
        } else {
            // The energy-drink visual is shown only while the effect is active and the player is
            // not invisible: active with invisibility gives false.
            playerObject.PlayerEffects.EnergyDrinkEffect.active.Merge(playerObject.PlayerProperties.invisibility,
                    (act, invis) => act && !invis)
                .ListenUpdates(val => { HighEnergyEffect.SetEffectState(controller, val); }, Priority.NotEmpty)
                .AddTo(playerObject.tails);
        }

        // Every controller is registered with the camera, which `ShowNextPlayer` and
        // `MixRelayPlayer` later iterate.
        cameraController.AddPlayer(controller);
        PlayerStatusbarManager.inst.InitTarget(playerObject, gameObj);
    }

    void CreateCharacter(PlayerObject playerObject)
    {
        // A second call for the same player does nothing, so each player has at most one
        // controller.
        if (characters.ContainsKey(playerObject)) return;
        CreateCharController(playerObject);
    }

    private void RemoveCharacter(PlayerObject playerObject, bool dead)
    {
        if (!characters.ContainsKey(playerObject)) return;
        // With `dead` true only the dictionary entry is dropped; the object and its `toDestroy`
        // entry stay.
        if (!dead) {
            var obj = characters[playerObject].gameObject;
            toDestroy.Remove(obj);
            Destroy(obj);
        }

        characters.Remove(playerObject);
    }

    void InitDrops(IEnumerable<DropObject> dropsCollection)
    {
        foreach (var drop in dropsCollection) {
            // Drops whose item already has a carrier get no view.
            if (drop.Item != null && drop.Item.carrier.value != null) continue;
            var thisDrop = drop;

            // A view is created at most once per drop, when its entity first becomes non-null; it
            // starts inactive until `DropItem` places it.
            drop.entity.Bind(entity => {
                    if (entity == null) return;
                    if (drops.ContainsKey(thisDrop)) return;
                    var view = Instantiate(levelData.drop, container);
                    switch (entity.Type) {
                        case DropEntityTypes.Item:
                            // Item drops load the prefab named after the item and gold rewards a
                            // fixed "Gold" prefab; other entity types leave the view without
                            // content.
                            PrefabObject.InstantiatePrefab(thisDrop.Item.item.name, view.item);
                            break;
                        case DropEntityTypes.GoldReward:
                            PrefabObject.InstantiatePrefab("Gold", view.item);
                            break;
                    }

                    ReactiveUI.SetActiveSafe(view, false);
                    drops.Add(thisDrop, view);
                    GoToButton.Init(thisDrop, view);
                    toDestroy.Add(view.gameObject);
                }, Priority.NotEmpty
            ).AddTo(tails);
        }
    }

    public IEnumerator DropItem(DropObject dropItem)
    {
        // Short delay before the view is looked up and positioned.
        yield return new WaitForSeconds(0.01f);

        var drop = drops[dropItem];
        drop.Init();

        // The view sits 0.05 units above the ground height found by raycasting at the drop's
        // position.
        drop.gameObject.transform.position =
            GeomUtils.HeightRaycast(dropItem.GetPosition()) + Vector3.up * 0.05f;
        drop.glow.gameObject.SetActive(true);
        AudioManager.Play("water-drop03");
        // The sound just played is attached to the drop so it is heard in 3D from that spot.
        AudioManager.AddSound3D(AudioManager.lastUsedSource, drop.transform);
    }

    public MoveController GetNearestManiac(Point from)
    {
        // The position is not used; the single stored maniac controller is returned.
        return ManiacMoveController;
    }

    public MoveController GetNearestTarget(Point from, Role role)
    {
        // Only the Maniac role has a target lookup; any other role gets null.
        if (role == Role.Maniac) {
            return GetNearestManiac(from);
        }

        return null;
    }

    private void Update()
    {
        // Iterating a copy lets destroyed entries be removed during the loop; null views are
        // skipped but left in place.
        foreach (var drop in drops.ToList()) {
            var dropView = drop.Value;
            if (dropView == null) continue;
            if (dropView.destroyed) drops.Remove(drop.Key);
        }

        if (!inited || me == null || level == null || level.timer == null) return;

        // Each frame the tick stream receives the level timer's deltaTime.
        GameTimer.tickStream.Send(level.timer.deltaTime);
        if (!Config.IsOfflineSimulation) {
            level.scheduler.Update();
        }
    }
    

    private IEnumerator UpdateVisibility()
    {
        // Refreshes step visibility every 0.1 seconds until `inited` is cleared or `me` becomes
        // null.
        while (inited && me != null) {
            levelData.steps.CheckVisibility();
            yield return new WaitForSeconds(0.1f);
        }
    }

    public void ShowNextPlayer(Role role)
    {
        // Picks the first camera player of the given role that is observable; if none qualifies,
        // the current view and subscription stay unchanged.
        var player = cameraController.players.FirstMatch(val => val != null
                                                                && val.playerData.role == role
                                                                && val.playerObject.isObservable.value);
        if (player != null) {
            // Only one watched player has a subscription at a time, so the previous one is
            // disposed before the switch.
            _connections.Dispose();
            var playerObject = player.playerObject;
            me.PlayerRelay.AddInspectPlayerInput(playerObject);
            cameraController.ShowPlayer(player);
            playerObject.isObservable.ListenUpdates(
                    val => {
                        // When the watched player stops being observable, `ChangePlayer` waits 1.5
                        // seconds and repeats the search.
                        if (!val) StartCoroutine(ChangePlayer(role));
                    },
                    Priority.NotEmpty)
                .AddTo(_connections);
        }
    }

    public IEnumerator ChangePlayer(Role role)
    {
        yield return new WaitForSeconds(1.5f);
        ShowNextPlayer(role);
    }

    public void MixRelayPlayer()
    {
        // Adds an inspect input for each camera player in order, up to and including the local
        // player; if `me` is not among them, every player is added.
        if (me.PlayerRelay == null) return;
        foreach (var player in cameraController.players) {
            me.PlayerRelay.AddInspectPlayerInput(player.playerObject);
            if (player.playerObject == me) return;
        }
    }
}
