// Replacement for Photon PUN 1 ("classic"): PhotonNetwork, the client's entry point, and the small
// types of its calls (PhotonPlayer, PhotonRoom (named apart from the match server's Room, which the client also uses), RoomOptions, TypedLobby, RaiseEventOptions, ErrorCode,
// DisconnectCause). The client of the in-process Photon server stand-in (stubs/Photon/Server), which
// is loaded apart (see IsolatedPhotonServer). Operations go to the server at once; what the server
// answers is dispatched by the hidden PhotonHandler in its Update, one frame's worth at a time, and
// only while isMessageQueueRunning: callbacks are called by name on every active MonoBehaviour that
// defines them (PunBehaviour has them all as virtual methods).
//
// Beyond stock PUN:
//   PhotonNetwork.DropConnection()   for tests: drops the connection as a timeout would.
//   The setting PHOTON_PLUGIN_FACTORY names the server's plugin factory (see IsolatedPhotonServer).
// The Photon user id (key of ReJoinRoom) is the player's NickName, or a generated one while that is empty.
using System;
using System.Collections;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Linq;
using Photon.Client;
using UnityEngine;

public static class PhotonNetwork
{
    public delegate void EventCallback(byte eventCode, object content, int senderId);

    /// <summary>Called for each event that reaches the client, with the sender's actor number (0: the server).</summary>
    public static EventCallback OnEventCall;

    public static int sendRate { get; set; } = 20;
    public static int sendRateOnSerialize { get; set; } = 10;

    /// <summary>While false, nothing that arrived is dispatched (PUN pauses it while a scene loads).</summary>
    public static bool isMessageQueueRunning { get; set; } = true;

    public static bool connected { get; private set; }
    public static bool connecting { get; private set; }

    public static PhotonPlayer player { get; } = new PhotonPlayer();

    /// <summary>The room the client is in, or null.</summary>
    public static PhotonRoom room { get; private set; }

    // The server is made on the first connect and kept for the process, so a reconnect finds its rooms.
    static IsolatedPhotonServer _server;
    static IsolatedPhotonServer.Peer _peer;
    static readonly Queue<Message> _incoming = new Queue<Message>();
    static readonly string _generatedUserId = Guid.NewGuid().ToString("N");
    static string _joiningRoom;
    static int _ping = 1;

    /// <summary>What the server sent (or the connection itself reports), and the frame from which it may be dispatched.</summary>
    class Message
    {
        public object[] items;
        public int dueFrame;
    }

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (connected || connecting)
        {
            Debug.LogWarning("ConnectUsingSettings: the client is already connected or connecting.");
            return false;
        }
        PhotonHandler.Ensure();
        connecting = true;
        try
        {
            if (_server == null)
                _server = IsolatedPhotonServer.Create();
            _peer = _server.Connect(items => _incoming.Enqueue(new Message { items = items }));
            Report("connected");
        }
        catch (Exception e)
        {
            Debug.LogError("Photon: the server could not be started: " + e);
            Report("connectFailed");
        }
        return true;
    }

    public static bool JoinOrCreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!CanJoin("JoinOrCreateRoom"))
            return false;
        roomOptions = roomOptions ?? new RoomOptions();
        var plugin = roomOptions.Plugins != null && roomOptions.Plugins.Length > 0 ? roomOptions.Plugins[0] : null;
        _joiningRoom = roomName;
        Call(() => _peer.JoinOrCreateRoom(roomName, plugin, roomOptions.PlayerTtl, roomOptions.EmptyRoomTtl, UserId, new Hashtable(player.CustomProperties)));
        return true;
    }

    /// <summary>Comes back into a room whose actor this user left inactive.</summary>
    public static bool ReJoinRoom(string roomName)
    {
        if (!CanJoin("ReJoinRoom"))
            return false;
        _joiningRoom = roomName;
        Call(() => _peer.ReJoinRoom(roomName, UserId, new Hashtable(player.CustomProperties)));
        return true;
    }

    /// <summary>Leaves the room; becomeInactive keeps the actor for the room's PlayerTtl, for a rejoin.</summary>
    public static bool LeaveRoom(bool becomeInactive = true)
    {
        if (room == null || _peer == null)
        {
            Debug.LogWarning("LeaveRoom: the client is not in a room.");
            return false;
        }
        Call(() => _peer.LeaveRoom(becomeInactive));
        return true;
    }

    /// <summary>Leaves the room for good and closes the connection.</summary>
    public static void Disconnect()
    {
        if (_peer != null)
        {
            var peer = _peer;
            Call(() =>
            {
                peer.LeaveRoom(false);
                peer.Disconnect();
            });
        }
        Reset();
    }

    /// <summary>
    /// For tests: the connection drops as if it timed out. The server's actor goes inactive (it can
    /// be rejoined within the room's PlayerTtl); the client is disconnected at once and gets
    /// OnConnectionFail(DisconnectByClientTimeout) on the next frame.
    /// </summary>
    public static void DropConnection()
    {
        if (_peer == null)
            return;
        _peer.Disconnect();
        Reset();
        Report("connectionFail", DisconnectCause.DisconnectByClientTimeout);
    }

    /// <summary>The application ends: its connection drops (the server keeps its actor for a rejoin), with no callback.</summary>
    internal static void Close()
    {
        if (_peer != null)
            _peer.Disconnect();
        Reset();
        isMessageQueueRunning = true;
    }

    /// <summary>Sends an event to the room: the server relays it to the others or hands it to the room's plugin.</summary>
    public static bool RaiseEvent(byte eventCode, object eventContent, bool sendReliable, RaiseEventOptions options)
    {
        if (room == null || _peer == null)
        {
            Debug.LogWarning("RaiseEvent: the client is not in a room.");
            return false;
        }
        Call(() => _peer.RaiseEvent(eventCode, eventContent));
        return true;
    }

    /// <summary>Milliseconds of the last round trip to the server (a call and its answer), at least 1.</summary>
    public static int GetPing()
    {
        return _ping;
    }

    static string UserId
    {
        get { return string.IsNullOrEmpty(player.NickName) ? _generatedUserId : player.NickName; }
    }

    static bool CanJoin(string operation)
    {
        if (!connected || _peer == null || room != null)
        {
            Debug.LogWarning(operation + ": the client must be connected to the master server and in no room.");
            return false;
        }
        return true;
    }

    /// <summary>Runs a call on the server, timing the round trip; the handler that dispatches the answer must be there.</summary>
    static void Call(Action call)
    {
        PhotonHandler.Ensure();
        var watch = Stopwatch.StartNew();
        call();
        _ping = Math.Max(1, (int)Math.Ceiling(watch.Elapsed.TotalMilliseconds));
    }

    static void Reset()
    {
        _peer = null;
        _incoming.Clear();
        connected = false;
        connecting = false;
        room = null;
        _joiningRoom = null;
    }

    /// <summary>Something the connection itself reports, dispatched from the next frame on.</summary>
    static void Report(params object[] items)
    {
        _incoming.Enqueue(new Message { items = items, dueFrame = Time.frameCount + 1 });
    }

    // ---- driven by PhotonHandler, each frame ----

    internal static void AdvanceServer(float seconds)
    {
        if (_server != null)
            _server.Advance(seconds);
    }

    /// <summary>Takes what the server sent and dispatches it, until the queue is paused or what is left is not due.</summary>
    internal static void Dispatch()
    {
        if (!isMessageQueueRunning)
            return;
        if (_peer != null)
            _peer.Service();
        while (isMessageQueueRunning && _incoming.Count > 0 && _incoming.Peek().dueFrame <= Time.frameCount)
            Dispatch(_incoming.Dequeue().items);
    }

    static void Dispatch(object[] message)
    {
        switch ((string)message[0])
        {
            case "connected":
                connecting = false;
                connected = true;
                SendCallback("OnConnectedToMaster");
                break;
            case "connectFailed":
                Reset();
                NetworkingPeer.RaiseConnectingError();
                break;
            case "connectionFail":
                SendCallback("OnConnectionFail", message[1]);
                break;
            case "joined":
                player.ID = (int)message[1];
                room = new PhotonRoom(_joiningRoom);
                _joiningRoom = null;
                SendCallback("OnJoinedRoom");
                break;
            case "joinFailed":
                _joiningRoom = null;
                SendCallback("OnPhotonJoinRoomFailed", new object[] { (short)message[1], (string)message[2] });
                break;
            case "left":
                room = null;
                player.ID = -1;
                SendCallback("OnLeftRoom");
                // As PUN does, the client goes back to the master server after leaving a room.
                SendCallback("OnConnectedToMaster");
                break;
            case "event":
                if (OnEventCall != null)
                    OnEventCall((byte)message[1], message[2], (int)message[3]);
                break;
        }
    }

    /// <summary>PUN calls a callback on every active MonoBehaviour that has a method of its name.</summary>
    static void SendCallback(string method, object argument = null)
    {
        foreach (var behaviour in UnityEngine.Object.FindObjectsOfType<UnityEngine.MonoBehaviour>().ToArray())
            if (behaviour.isActiveAndEnabled)
                MessageDispatch.Send(behaviour, method, argument);
    }
}

/// <summary>A player as the client knows it: the local one is PhotonNetwork.player.</summary>
public class PhotonPlayer
{
    /// <summary>The actor number in the current room (-1 outside a room).</summary>
    public int ID { get; internal set; } = -1;
    public string NickName { get; set; }

    /// <summary>Sent along with each join, where the room's plugin reads them.</summary>
    public Hashtable CustomProperties { get; private set; } = new Hashtable();
}

public class PhotonRoom
{
    internal PhotonRoom(string name)
    {
        Name = name;
    }

    public string Name { get; private set; }
}

public class RoomOptions
{
    /// <summary>The server plugin that the room is created with (the first name is used).</summary>
    public string[] Plugins { get; set; }

    /// <summary>Milliseconds an actor that went inactive is kept for a rejoin (0: it leaves at once).</summary>
    public int PlayerTtl { get; set; }

    /// <summary>Milliseconds an empty room is kept.</summary>
    public int EmptyRoomTtl { get; set; }
}

public class TypedLobby
{
    public static readonly TypedLobby Default = new TypedLobby();
}

/// <summary>The game raises its events with no options.</summary>
public class RaiseEventOptions
{
}

/// <summary>Codes an operation fails with (the values the server stand-in answers with).</summary>
public static class ErrorCode
{
    public const short GameDoesNotExist = 32758;
    public const short PluginReportedError = 32752;
    public const short JoinFailedWithRejoinerNotFound = 32748;
    public const short JoinFailedFoundActiveJoiner = 32746;
}

public enum DisconnectCause
{
    InternalReceiveException = 1039,
    DisconnectByClientTimeout = 1040,
}
