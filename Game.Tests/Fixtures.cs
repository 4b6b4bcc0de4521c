using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using GameCore.Net.Rest;
using GameCore.Common.Game.Abilities;
using GameCore.Common.Game.Movement;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using GameSimulation.Core;
using GameSimulation.Utils;
using Google.Protobuf;
using Photon.Hive;
using Xunit;
using static GameCore.Net.Rest.Server.Game.Types;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    /// <summary>
    /// What the tests share: the game config (synced once per process, as a server does) and a game
    /// clock that the tests move by hand.
    /// </summary>
    public static class Game
    {
        public static double Now;

        static Game()
        {
            GameTimer.clock = () => Now;
            if (!Config.Inst.loaded)
                Config.Inst.OnSync(JsonParser.Default.Parse<GameCore.Net.Rest.GameConfig>(Resource("config/game.json")));
        }

        /// <summary>
        /// The movement of a server process: a client run earlier in the same test process leaves
        /// its own pathfinder and movement validator in PlayerMovement's statics.
        /// </summary>
        public static void AsServer()
        {
            PlayerMovement.pathfinder = new BasePathfinder();
            PlayerMovement.movementValidator = new BaseMovementValidator();
        }

        public static string Resource(string path)
        {
            return File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", path));
        }

        /// <summary>Lets seconds of game time pass in ticks of 0.05 s, as the server's driver does.</summary>
        public static void Run(float seconds, Func<bool> until = null)
        {
            for (var t = 0f; t < seconds && (until == null || !until()); t += 0.05f)
            {
                Now += 0.05;
                lock (GameTimer.sync) GameTimer.tickStream.Send(0.05f);
            }
        }
    }

    /// <summary>
    /// The match server as the program runs it: the Backend stand-in on 127.0.0.1 (started once per
    /// process; the plugins find it through GAME_API_URL) and a Photon server stand-in that loads
    /// the game's plugins. Clients are ServerPeers whose messages land in their inboxes. Disposing
    /// it lets its clients go and its rooms close, as the server does with rooms left empty.
    /// </summary>
    public class ServerWorld : IDisposable
    {
        private readonly List<Client> _clients = new List<Client>();
        private static readonly string Api = StartBackend();
        private static readonly HttpClient Http = new HttpClient();
        private static int _devices;

        public readonly PhotonServer Server = PhotonServer.Load("Game", "GameSimulation.Plugins.PluginFactory");

        public ServerWorld()
        {
            Game.AsServer();
        }

        private static string StartBackend()
        {
            var url = Backend.BackendServer.Start();
            System.Environment.SetEnvironmentVariable("GAME_API_URL", url);
            return url;
        }

        /// <summary>A new user of the backend, as a first start of the client makes one.</summary>
        public static StateUser NewUser()
        {
            var body = new RequestContainer {Data = new Auth.Types.Start {DeviceId = "device" + ++_devices}.ToByteString()};
            var answer = Http.PostAsync(Api + "/auth/start", new ByteArrayContent(body.ToByteArray())).Result;
            return StateMain.Parser.ParseFrom(answer.Content.ReadAsByteArrayAsync().Result).User;
        }

        public Client Connect(long userId)
        {
            var client = new Client {UserId = userId};
            client.Peer = Server.Connect(message => client.Inbox.Add(message));
            _clients.Add(client);
            return client;
        }

        /// <summary>Lets server time (the game's clock too) pass in steps, handing each client what was sent to it.</summary>
        public void Run(float seconds, IEnumerable<Client> clients)
        {
            for (var t = 0f; t < seconds; t += 0.05f)
            {
                Game.Now += 0.05;
                Server.Advance(0.05f);
                foreach (var client in clients) client.Peer.Service();
            }
        }

        public void Dispose()
        {
            _clients.ForEach(client => client.Peer.LeaveRoom(false));
            Run(61, _clients);
        }

        public class Client
        {
            public long UserId;
            public ServerPeer Peer;
            public readonly List<object[]> Inbox = new List<object[]>();

            public void Join(string room, string plugin, Hashtable properties)
            {
                properties["userId"] = UserId;
                Peer.JoinOrCreateRoom(room, plugin, 0, 30000, UserId.ToString(), properties);
            }

            /// <summary>The contents of the events with the code that reached this client.</summary>
            public List<T> Events<T>(byte code, MessageParser<T> parser) where T : IMessage<T>
            {
                return Inbox.Where(m => (string) m[0] == "event" && (byte) m[1] == code).Select(m => parser.ParseFrom((byte[]) m[2])).ToList();
            }
        }
    }

    /// <summary>An IGameHost that keeps what the match sends.</summary>
    public class RecordingHost : IGameHost
    {
        public readonly List<(IList<int> actors, byte code, IMessage message)> Sent = new List<(IList<int>, byte, IMessage)>();

        public void Log(string text) { }
        public void BroadcastEvent(byte evCode, IMessage message) { Sent.Add((null, evCode, message)); }
        public void BroadcastEvent(IList<int> recieverActors, byte evCode, IMessage message) { Sent.Add((recieverActors, evCode, message)); }
        public void SendStartMatch(int map, Dictionary<long, int> characters, Action callback) { callback(); }
        public void SendAddItem(AddItem data) { }
        public void SendUseItem(UseItem data) { }
        public void SendOpenChest(OpenChest data) { }
        public void SendMatchResults(List<Result.Types.MatchResult> results, Action callback) { callback(); }

        public IEnumerable<T> Messages<T>(byte code) where T : IMessage
        {
            return Sent.Where(s => s.code == code).Select(s => s.message).OfType<T>();
        }
    }

    /// <summary>
    /// A match on the server side: a lobby room of four survivors (characters 1–4) and a maniac
    /// (101), a Simulation bound to it, started on a map (or on the given level data). Players are
    /// people unless bots is set; setup may change each player's data (skills, items) before the
    /// match starts, and dice, if given, are the source of the level's rolls.
    /// </summary>
    public class Match : IDisposable
    {
        public readonly RecordingHost Host = new RecordingHost();
        public readonly Simulation Simulation;
        public readonly List<PlayerData> Players;

        public Match(Map map = Map.Bunker, bool bots = false, int level = 1, Action<PlayerData> setup = null,
            Random dice = null, LevelData levelData = null)
        {
            Game.AsServer();
            var room = new Room(map);
            var characters = new[] {1, 2, 3, 4, 101};
            Players = characters.Select((id, i) => new PlayerData
            {
                userId = 100 + i, actorNr = i + 1, characterId = id, username = "P" + i, level = level, rank = 1,
                isFilled = true, isBot = bots, ready = true
            }).ToList();
            if (setup != null) Players.ForEach(setup);
            Players.ForEach(p => room.AddPlayer(p));
            Simulation = new Simulation(Host, GameSimulation.Plugins.TickDriver.PeriodMs);
            Simulation.Init(Game.Resource("config/ai.json"));
            Simulation.RestoreRoom(room.RoomId);
            Simulation.StartGame(levelData ?? UnityEngine.JsonUtility.FromJson<LevelData>(Game.Resource("levels/" + map + ".json")));
            if (dice != null) Simulation.level.random = new GameRandom(dice);
            Simulation.StartGame();
        }

        public GameCore.Common.Game.Level Level => Simulation.level;
        public PlayerObject Survivor(int i) => Level.survivors[i];
        public PlayerObject Maniac => Level.maniacs[0];

        private uint _inputId;

        /// <summary>Walks the player to the point through move inputs, as its client would.</summary>
        public void MoveTo(PlayerObject player, Point point)
        {
            var delta = new MoveInput.Types.MoveDelta {Id = (int) ++_inputId};
            point.Serialize(delta);
            Simulation.GameMoveInput(player.playerData.actorNr, new MoveInput {Buffer = {delta}});
            Game.Run(30, () => player.position.value.Distance(point) < 0.1f);
        }

        /// <summary>
        /// Lets game time pass while each human player's client keeps sending its move input (empty
        /// while it stands still), as an idle client does; the server drops a player idle for 60 s.
        /// </summary>
        public void Run(float seconds, Func<bool> until = null)
        {
            Game.Run(seconds, () =>
            {
                Players.Where(p => !p.isBot).ToList().ForEach(p => Simulation.GameMoveInput(p.actorNr, new MoveInput()));
                return until != null && until();
            });
        }

        /// <summary>Sends the player's use of an ability on the target, as its client would.</summary>
        public void Use<TAbility>(PlayerObject player, GameInstance target, GameInstance source = null) where TAbility : BaseAbility
        {
            Simulation.GameUseAbilityInput(player.playerData.actorNr, new UseAbilityInput
            {
                Id = ++_inputId,
                AbilityId = player.PlayerAbilities.GetAbility<TAbility>().ability.id,
                TargetId = target.instanceId,
                SourceId = source != null ? source.instanceId : 0
            });
        }

        public void Dispose()
        {
            Simulation.ResetGame();
            Simulation.Dispose();
        }
    }

    /// <summary>
    /// The client as the start program runs it: the Backend stand-in (the one ServerWorld uses), a new device
    /// with its own PlayerPrefs, the start program's boot scene, and the engine stepped by hand in frames of
    /// 0.05 s, with the game's clock on the engine's time (so stepping quickly runs a match quickly). Each
    /// instance is a new play session; Dispose ends it and gives back the clock and the offline flag that
    /// the server-side tests share.
    /// </summary>
    public sealed class ClientWorld : IDisposable
    {
        private static readonly HttpClient Http = new HttpClient();
        private static readonly string Data = Path.Combine(Path.GetTempPath(), "game-tests-" + System.Environment.ProcessId);
        private static int _devices;
        private readonly Func<double> _clock = GameTimer.clock;

        /// <summary>The signed-in user's state as the backend keeps it.</summary>
        public static StateUser BackendUser()
        {
            var body = new RequestContainer {Token = RestClient.Inst.token}.ToByteArray();
            var answer = Http.PostAsync(RestClient.Inst.apiUrl + "/user/info", new ByteArrayContent(body)).Result;
            return StateMain.Parser.ParseFrom(answer.Content.ReadAsByteArrayAsync().Result).User;
        }

        public ClientWorld()
        {
            GameTimer.clock = () => UnityEngine.Time.time;
            System.Environment.SetEnvironmentVariable("GAME_API_URL", Backend.BackendServer.Start());
            System.Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", Data);
            var prefs = Path.Combine(Data, "PlayerPrefs" + ++_devices + ".json");
            if (File.Exists(prefs)) File.Delete(prefs);
            System.Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS_PATH", prefs);
            System.Environment.SetEnvironmentVariable("UNITY_DEVICE_ID", "client" + _devices + "-" + System.Environment.ProcessId);
            Start();
        }

        public static bool MainMenuShown()
        {
            var menu = GameCore.Common.StateMachine.PanelPool.Get<GameCore.UI.MainMenu.UIMainMenu>();
            return menu != null && menu.gameObject.activeInHierarchy;
        }

        /// <summary>Runs frames until the condition holds (true) or the seconds have passed (false).</summary>
        public bool Run(Func<bool> until, float seconds = 10f)
        {
            for (var t = 0f; t < seconds; t += 0.05f)
            {
                if (until())
                    return true;
                UnityEngine.EngineLoop.Step(0.05f);
            }
            return until();
        }

        /// <summary>Closes the client, as quitting does (the profile is saved and let go), and starts it again on the same device.</summary>
        public void Restart()
        {
            Close();
            Start();
        }

        private static void Start()
        {
            UnityEngine.EngineLoop.Reset();
            ForgetSceneObjects();
            Player.BootScene.Build();
        }

        /// <summary>
        /// A new play session starts without the last one's scene: as Unity reloads the scripts between
        /// sessions, the statics in which the scene's scripts keep scene objects let them go (a field of an
        /// engine object's type becomes null, a list or dictionary of such objects is emptied), so that the
        /// screens' registries (frames, slots, anchors) fill again from the new scene.
        /// </summary>
        private static void ForgetSceneObjects()
        {
            var scripts = typeof(GameCore.Common.StateMachine).Assembly.GetTypes()
                .Where(t => typeof(UnityEngine.Component).IsAssignableFrom(t) && !t.ContainsGenericParameters);
            foreach (var field in scripts.SelectMany(t => t.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)))
            {
                if (field.IsInitOnly || field.IsLiteral)
                    continue;
                var type = field.FieldType;
                var held = type.IsGenericType ? type.GetGenericArguments().Last() : null;
                if (typeof(UnityEngine.Object).IsAssignableFrom(type))
                    field.SetValue(null, null);
                else if (held != null && typeof(UnityEngine.Object).IsAssignableFrom(held))
                {
                    var objects = field.GetValue(null);
                    (objects as IList)?.Clear();
                    (objects as IDictionary)?.Clear();
                }
            }
        }

        private static void Close()
        {
            // Quitting ends the match's connection too (offline, the match simulated inside the client).
            GameCore.Multiplayer.MultiplayerCarrier.instance?.Disconnect();
            (Profile.Inst.value as Profile)?.Dispose();
        }

        public void Dispose()
        {
            Close();
            UnityEngine.EngineLoop.Reset();
            GameTimer.clock = _clock;
            Config.IsOfflineSimulation = false;
        }
    }
}
