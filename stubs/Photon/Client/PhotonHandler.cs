// Replacement for Photon PUN 1 ("classic"): PhotonHandler, the hidden MonoBehaviour that runs the
// connection each frame, and NetworkingPeer's ConnectingError. Both as this game's PUN had them, beyond
// stock PUN: PhotonHandler.SP.BeforeSendStream fires before each send tick (sendRate times a second, in a room),
// and NetworkingPeer.ConnectingError is raised when connecting fails.
using System;
using UnityEngine;

public class PhotonHandler : MonoBehaviour
{
    static PhotonHandler _sp;

    /// <summary>Fires before each send tick, sendRate times a second while in a room.</summary>
    public readonly EmptyStream BeforeSendStream = new EmptyStream();

    float _untilSend;

    /// <summary>The handler (made, hidden and kept across scenes, when there is none).</summary>
    public static PhotonHandler SP
    {
        get
        {
            Ensure();
            return _sp;
        }
    }

    internal static void Ensure()
    {
        if (_sp != null)
            return;
        var go = new GameObject("PhotonMono");
        DontDestroyOnLoad(go);
        _sp = go.AddComponent<PhotonHandler>();
    }

    /// <summary>The handler lives as long as the application (it is kept across scenes): the connection drops with it.</summary>
    void OnDestroy()
    {
        if (_sp == this)
            PhotonNetwork.Close();
    }

    /// <summary>Server time moves on, what arrived is dispatched, and a send tick comes when it is due.</summary>
    void Update()
    {
        PhotonNetwork.AdvanceServer(Time.unscaledDeltaTime);
        PhotonNetwork.Dispatch();

        // At most one tick a frame; the time over is carried, so that ticks keep to sendRate on average. There is
        // nothing to send outside a room.
        if (PhotonNetwork.room == null)
        {
            _untilSend = 0f;
            return;
        }
        _untilSend -= Time.unscaledDeltaTime;
        if (_untilSend > 0f)
            return;
        _untilSend = Math.Max(0f, _untilSend + 1f / Math.Max(1, PhotonNetwork.sendRate));
        BeforeSendStream.Send();
    }
}

public static class NetworkingPeer
{
    /// <summary>Raised when a connect fails (the server could not be reached or started).</summary>
    public static event Action ConnectingError;

    internal static void RaiseConnectingError()
    {
        if (ConnectingError != null)
            ConnectingError();
    }
}
