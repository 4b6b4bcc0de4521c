using System;

namespace GameCore.Multiplayer
{
    /// <summary>
    /// One way of playing a match that MultiplayerCarrier drives: PhotonMultiplayer (online) or
    /// OfflineMultiplayer (the simulation inside the client, against bots).
    /// </summary>
    public interface IMultiplayer : IDisposable
    {
        /// <summary>
        /// True while the game connection is lost.
        /// </summary>
        ICell<bool> badConnection { get; }
        void Connect(long userId, bool reconnect);
        void JoinLobby(long userId, string username, int characterId, int rank, int level, int skillLevel);
        void LeaveLobby();
        void LeaveRoom();
        void PlayerReady();
        void StartGame();
        void EndGame();
        void Disconnect();
    }
}
