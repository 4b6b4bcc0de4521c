// Stand-in for the Photon server (the host that loads the game's server plugins): rooms, actors with
// properties, events and timers, in-process. A client is a ServerPeer; what the server sends it is
// queued and handed over, as object[] messages, when the client services its peer.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Photon.Hive.Plugin;

namespace Photon.Hive
{
    public class PhotonServer
    {
        readonly IPluginFactory _factory;
        readonly Dictionary<string, GameRoom> _rooms = new Dictionary<string, GameRoom>();
        readonly List<Timer> _timers = new List<Timer>();
        int _nextPeerId;

        /// <summary>Milliseconds of server time, moved on by Advance.</summary>
        public double Now { get; private set; }

        public PhotonServer(IPluginFactory factory)
        {
            _factory = factory;
        }

        /// <summary>Loads the plugin factory by its assembly and type name, as the server's plugin setting names it.</summary>
        public static PhotonServer Load(string assemblyName, string factoryType)
        {
            var assembly = Assembly.Load(new AssemblyName(assemblyName));
            return new PhotonServer((IPluginFactory)Activator.CreateInstance(assembly.GetType(factoryType, true)));
        }

        public ServerPeer Connect(Action<object[]> receive)
        {
            return new ServerPeer(this, ++_nextPeerId, receive);
        }

        public GameRoom GetRoom(string name)
        {
            GameRoom room;
            return _rooms.TryGetValue(name, out room) ? room : null;
        }

        /// <summary>Moves server time on, firing the timers that fall due and closing rooms whose time ran out.</summary>
        public void Advance(float seconds)
        {
            var until = Now + seconds * 1000;
            while (true)
            {
                var next = _timers.Where(t => t.due <= until).OrderBy(t => t.due).FirstOrDefault();
                if (next == null) break;
                Now = Math.Max(Now, next.due);
                if (next.interval > 0) next.due += next.interval;
                else _timers.Remove(next);
                next.callback();
            }
            Now = until;
            foreach (var room in _rooms.Values.ToList()) room.CheckTimeouts();
        }

        internal GameRoom CreateRoom(string name, string plugin, int playerTtl, int emptyRoomTtl, out string error)
        {
            var room = new GameRoom(this, name, playerTtl, emptyRoomTtl);
            error = null;
            if (plugin != null)
            {
                // Every plugin gets an empty settings dictionary here, in both Create and
                // SetupInstance, where the Photon server hands it the key-value settings
                // configured for that plugin.
                room.Plugin = _factory.Create(room, plugin, new Dictionary<string, string>(), out error);
                if (room.Plugin == null || !room.Plugin.SetupInstance(room, new Dictionary<string, string>(), out error))
                    return null;
            }
            _rooms.Add(name, room);
            return room;
        }

        internal void RemoveRoom(GameRoom room)
        {
            _rooms.Remove(room.GameId);
            _timers.RemoveAll(t => t.room == room);
        }

        internal Timer AddTimer(GameRoom room, Action callback, int dueTimeMs, int intervalMs)
        {
            var timer = new Timer { room = room, callback = callback, due = Now + dueTimeMs, interval = intervalMs };
            _timers.Add(timer);
            return timer;
        }

        internal void StopTimer(object timer)
        {
            _timers.Remove(timer as Timer);
        }

        internal class Timer
        {
            public GameRoom room;
            public Action callback;
            public double due;
            public int interval;
        }
    }

    public class Actor : IActor
    {
        public int ActorNr { get; internal set; }
        public string UserId { get; internal set; }
        public string Nickname { get; internal set; }
        public Hashtable Properties { get; internal set; }
        public bool IsActive { get { return Peer != null; } }
        internal ServerPeer Peer;
        internal double InactiveSince;
    }

    /// <summary>One room on the server, with its plugin (when the client named one).</summary>
    public class GameRoom : IPluginHost
    {
        readonly PhotonServer _server;
        readonly int _playerTtl;
        readonly int _emptyRoomTtl;
        readonly List<Actor> _actors = new List<Actor>();
        int _nextActorNr;
        double _emptySince;

        internal IGamePlugin Plugin;

        internal GameRoom(PhotonServer server, string name, int playerTtl, int emptyRoomTtl)
        {
            _server = server;
            GameId = name;
            _playerTtl = playerTtl;
            _emptyRoomTtl = emptyRoomTtl;
        }

        public string GameId { get; private set; }
        public IList<IActor> GameActors { get { return _actors.Cast<IActor>().ToList(); } }
        public IList<IActor> GameActorsActive { get { return _actors.Where(a => a.IsActive).Cast<IActor>().ToList(); } }

        /// <summary>
        /// cacheOp is ignored and nothing enters a room event cache, unlike the Photon server,
        /// which adds events to the cache or removes them from it as cacheOp asks; only the
        /// CustomEventContent entry of data reaches the receivers.
        /// </summary>
        public void BroadcastEvent(IList<int> recieverActors, int senderActor, byte evCode, Dictionary<byte, object> data, byte cacheOp)
        {
            object content = null;
            if (data != null) data.TryGetValue(ParameterCode.CustomEventContent, out content);
            foreach (var actor in _actors.Where(a => a.IsActive && (recieverActors == null || recieverActors.Contains(a.ActorNr))).ToList())
                actor.Peer.Send("event", evCode, content, senderActor);
        }

        public object CreateTimer(Action callback, int dueTimeMs, int intervalMs)
        {
            return _server.AddTimer(this, callback, dueTimeMs, intervalMs);
        }

        public void StopTimer(object timer)
        {
            _server.StopTimer(timer);
        }

        internal void Join(ServerPeer peer, string userId, Hashtable properties, bool created, bool rejoin)
        {
            var actor = rejoin ? _actors.First(a => a.UserId == userId) : new Actor { ActorNr = ++_nextActorNr, UserId = userId, Properties = new Hashtable() };
            actor.Nickname = userId;
            if (properties != null) foreach (DictionaryEntry entry in properties) actor.Properties[entry.Key] = entry.Value;
            var info = new CallInfo(actor.ActorNr) { ActorProperties = actor.Properties, IsRejoin = rejoin };
            info.Run(() =>
            {
                if (Plugin == null) info.Continue();
                else if (created) Plugin.OnCreateGame(info);
                else Plugin.OnJoin(info);
            });
            // Continued and Failed are read as soon as the plugin returns, so a plugin that defers
            // its Continue, for example until an HTTP reply, has the join refused here; the Photon
            // server lets a plugin continue such a call later.
            if (info.Failed != null || !info.Continued)
            {
                if (created) Close();
                peer.Send("joinFailed", ErrorCodes.PluginReportedError, info.Failed ?? "refused");
                return;
            }
            if (!rejoin) _actors.Add(actor);
            actor.Peer = peer;
            peer.Room = this;
            peer.ActorNr = actor.ActorNr;
            peer.Send("joined", actor.ActorNr);
        }

        internal void RaiseEvent(ServerPeer peer, byte code, object data)
        {
            var info = new CallInfo(peer.ActorNr) { EvCode = code, Data = data };
            info.Run(() =>
            {
                if (Plugin == null) info.Continue();
                else Plugin.OnRaiseEvent(info);
            });
            // As in Join, only a Continue made during the plugin call counts: a deferred one drops
            // the event here, while the Photon server would still deliver it.
            if (!info.Continued) return;
            foreach (var actor in _actors.Where(a => a.IsActive && a.Peer != peer))
                actor.Peer.Send("event", code, data, peer.ActorNr);
        }

        /// <summary>
        /// An actor that goes inactive (a dropped connection, or a leave that keeps the place) stays for
        /// the room's player time to live; a zero one means it leaves at once.
        /// </summary>
        internal void Leave(ServerPeer peer, bool becomeInactive)
        {
            var actor = _actors.FirstOrDefault(a => a.Peer == peer);
            if (actor == null) return;
            actor.Peer = null;
            peer.Room = null;
            var inactive = becomeInactive && _playerTtl != 0;
            if (inactive) actor.InactiveSince = _server.Now;
            else _actors.Remove(actor);
            var info = new CallInfo(actor.ActorNr) { IsInactive = inactive };
            info.Run(() => { if (Plugin != null) Plugin.OnLeave(info); });
            if (!_actors.Any(a => a.IsActive)) _emptySince = _server.Now;
            CheckTimeouts();
        }

        internal void CheckTimeouts()
        {
            foreach (var actor in _actors.Where(a => !a.IsActive && _playerTtl > 0 && _server.Now - a.InactiveSince >= _playerTtl).ToList())
            {
                _actors.Remove(actor);
                var info = new CallInfo(actor.ActorNr) { IsInactive = false };
                info.Run(() => { if (Plugin != null) Plugin.OnLeave(info); });
            }
            if (!_actors.Any(a => a.IsActive) && _server.Now - _emptySince >= _emptyRoomTtl)
                Close();
        }

        void Close()
        {
            if (_server.GetRoom(GameId) != this) return;
            _server.RemoveRoom(this);
            var info = new CallInfo(0);
            info.Run(() => { if (Plugin != null) Plugin.OnCloseGame(info); });
        }
    }

    internal class CallInfo : ICreateGameCallInfo, IJoinGameCallInfo, IRaiseEventCallInfo, ILeaveGameCallInfo, ICloseGameCallInfo
    {
        public CallInfo(int actorNr) { ActorNr = actorNr; }
        public int ActorNr { get; private set; }
        public Hashtable ActorProperties { get; set; }
        public bool IsRejoin { get; set; }
        public byte EvCode { get; set; }
        public object Data { get; set; }
        public bool IsInactive { get; set; }
        public bool Continued { get; private set; }
        public string Failed { get; private set; }
        public void Continue() { Continued = true; }
        public void Fail(string msg = null) { Failed = msg ?? "failed"; }
        public void Cancel() { }

        /// <summary>A plugin that throws fails the call, as the server reports a plugin error.</summary>
        public void Run(Action call)
        {
            try { call(); }
            catch (Exception e) { Failed = e.Message; Console.Error.WriteLine(e); }
        }
    }

    /// <summary>
    /// A client's connection to the server. Its calls and the messages it gets carry only plain types
    /// (messages are object[] whose first item names them: joined, joinFailed, left, event), so that a
    /// client can talk to a server loaded apart from it.
    /// </summary>
    public class ServerPeer
    {
        readonly PhotonServer _server;
        readonly Action<object[]> _receive;
        readonly Queue<object[]> _queue = new Queue<object[]>();

        internal GameRoom Room;
        internal int ActorNr;

        internal ServerPeer(PhotonServer server, int id, Action<object[]> receive)
        {
            _server = server;
            _receive = receive;
        }

        public bool Connected { get; private set; } = true;

        internal void Send(params object[] message)
        {
            _queue.Enqueue(message);
        }

        /// <summary>Hands the queued messages to the client, in the order they were sent.</summary>
        public void Service()
        {
            while (_queue.Count > 0) _receive(_queue.Dequeue());
        }

        public void JoinOrCreateRoom(string name, string plugin, int playerTtl, int emptyRoomTtl, string userId, Hashtable properties)
        {
            var room = _server.GetRoom(name);
            var created = room == null;
            if (created)
            {
                string error;
                room = _server.CreateRoom(name, plugin, playerTtl, emptyRoomTtl, out error);
                if (room == null)
                {
                    Send("joinFailed", ErrorCodes.PluginReportedError, error);
                    return;
                }
            }
            room.Join(this, userId, properties ?? new Hashtable(), created, false);
        }

        public void ReJoinRoom(string name, string userId, Hashtable properties)
        {
            var room = _server.GetRoom(name);
            var actor = room == null ? null : room.GameActors.FirstOrDefault(a => a.UserId == userId);
            if (room == null) Send("joinFailed", ErrorCodes.GameDoesNotExist, "Game does not exist");
            else if (actor == null) Send("joinFailed", ErrorCodes.JoinFailedWithRejoinerNotFound, "Rejoiner not found");
            else if (actor.IsActive) Send("joinFailed", ErrorCodes.JoinFailedFoundActiveJoiner, "Found active joiner");
            else room.Join(this, userId, properties, false, true);
        }

        public void RaiseEvent(byte code, object content)
        {
            if (Room != null) Room.RaiseEvent(this, code, content);
        }

        public void LeaveRoom(bool becomeInactive)
        {
            if (Room == null) return;
            Room.Leave(this, becomeInactive);
            Send("left");
        }

        /// <summary>A dropped connection: the actor goes inactive and nothing more reaches this peer.</summary>
        public void Disconnect()
        {
            if (Room != null) Room.Leave(this, true);
            Connected = false;
            _queue.Clear();
        }
    }
}
