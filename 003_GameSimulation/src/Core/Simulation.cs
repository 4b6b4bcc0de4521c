/*
 * Runs one game session on the server by pairing a Room from the static registry with a GameCore
 * instance. The expected order is RestoreRoom, then JoinRoom with the token from the lobby, then
 * PlayerReady until CheckRoom() reports Ready. After that, StartGame(levelData) builds the game
 * and StartGame() starts it with the room's players. Input methods forward to the game and do
 * nothing before it exists. ResetGame disposes the game and the room, and Dispose also releases
 * the host, the LevelReady stream and its subscriptions.
 */
using System.Collections;
using System.Collections.Generic;
using GameCore;
using GameCore.Common.Game;
using GameCore.Data;
using GameCore.Data.MapObjects;
using GameCore.Tools;
using GameSimulation.Utils;
using UniRx;

namespace GameSimulation.Core
{
    public class Simulation
    {
        private IGameHost _host;
        private uint _sendRate;
        private Room _room;
        private GameCore _game;
        private ConnectionCollector _connections;
        /// <summary>
        /// Re-sends the game's LevelReady signal once StartGame() has subscribed to it.
        /// </summary>
        public EmptyStream LevelReady = new EmptyStream();

        public bool Started
        {
            get { return _game != null && _game.Started; }
        }

        /// <summary>
        /// Exposes the game typed as Level; null until StartGame(levelData) runs.
        /// </summary>
        public Level level
        {
            get { return _game; }
        }

        /// <summary>
        /// Reads _game directly, so StartGame(levelData) must have run first.
        /// </summary>
        public IStream<EndGameMessage> OfflineGameEnded
        {
            get { return _game.OfflineGameEnded; }
        }

        public string Map
        {
            // The "G" format gives the enum member's name; the result is null when no room is
            // bound.
            get { return (_room != null ? _room.Map.ToString("G") : null); }
        }

        public Simulation(IGameHost host, uint sendRate)
        {
            _host = host;
            _sendRate = sendRate;
            _connections = new ConnectionCollector();
        }

        public void Init(string aiConfig)
        {
            GameDataStorage.Init(aiConfig);
        }

        public bool RestoreRoom(string roomId)
        {
            // Looks the id up in Room's static registry; false means no live room has that id.
            _room = Room.GetRoomByRoomId(roomId);
            return _room != null;
        }

        public bool JoinRoom(PlayerData player)
        {
            if (_room == null)
            {
                return false;
            }
            return _room.AddPlayer(player);
        }

        /// <summary>
        /// Binds a reconnecting client: the token reserved by the lobby maps to a userId, and the
        /// room gives that player this actorNr.
        /// </summary>
        public bool JoinRoom(string token, int actorNr)
        {
            if (_room == null)
            {
                return false;
            }
            return _room.UseGameToken(token, actorNr);
        }

        public void StartGame(LevelData levelData)
        {
            _game = new GameCore(_host, _sendRate);
            _game.Init(levelData);
        }

        public void LeaveRoom(long userId)
        {
            if (_game != null)
            {
                _game.Disconnect(userId);
            }
        }

        /// <summary>
        /// When a room is bound this is the room's live player list, so later room changes show
        /// through.
        /// </summary>
        public List<PlayerData> GetPlayers()
        {
            return _room == null
                ? new List<PlayerData>()
                : _room.players;
        }

        public bool CheckRoom(Role role)
        {
            return _room != null && _room.HasSlot(role);
        }

        public bool CheckRoom()
        {
            return _room != null && _room.RoomState == RoomState.Ready;
        }

        public bool CheckPlayerCanJoin(long userId)
        {
            return _game != null
                ? _game.CheckPlayerCanJoin(userId)
                : false;
        }

        public void PlayerReady(int actorNr)
        {
            if (_room == null)
            {
                return;
            }
            // Marks the player ready in the room, and when the game already exists also lets that
            // actor try to rejoin it.
            _room.PlayerReady(actorNr);
            if (_game == null)
            {
                return;
            }
            _game.TryRejoin(actorNr);
        }

        public void ForceUpdate(int actorNr)
        {
            if (_game == null)
            {
                return;
            }
            _game.ForceUpdate(actorNr);
        }

        /// <summary>
        /// Needs a bound room and a prior StartGame(levelData). The LevelReady subscription is kept
        /// in _connections so Dispose can release it, and Room.Start makes RoomState report
        /// Started.
        /// </summary>
        public void StartGame()
        {
            _game.LevelReady.Listen(() => LevelReady.Send()).AddTo(_connections);
            _game.Start(_room.players);
            _room.Start();
        }

        public void GameMoveInput(int actorNr, MoveInput inputMessage)
        {
            if (_game != null)
            {
                _game.SendMoveInput(actorNr, inputMessage);
            }
        }

        public void GameUseAbilityInput(int actorNr, UseAbilityInput inputMessage)
        {
            if (_game != null)
            {
                _game.SendUseAbilityInput(actorNr, inputMessage, false);
            }
        }

        public void GameCancelAbilityInput(int actorNr, CancelAbilityInput inputMessage)
        {
            if (_game != null)
            {
                _game.SendCancelAbilityInput(actorNr, inputMessage);
            }
        }

        public void GameInpectPlayerInput(int actorNr, InspectPlayerInput inputMessage)
        {
            if (_game != null)
            {
                _game.SendInspectPlayerInput(actorNr, inputMessage);
            }
        }

        public void GameEmotionInput(int actorNr, EmotionInput inputMessage)
        {
            if (_game != null)
            {
                _game.SendEmotionInput(actorNr, inputMessage);
            }
        }

        public void StartCoroutine(IEnumerator coro)
        {
            // Needs an existing game; the coroutine runs on the game's scheduler.
            _game.scheduler.StartCoroutine(coro);
        }

        public void PlayerEndGame(int actorNr)
        {
            if (_game != null)
            {
                _game.ForceEndGame(actorNr);
            }
        }

        /// <summary>
        /// Each part is disposed and nulled only when present, so a second call does nothing;
        /// disposing the room also removes it from the registry.
        /// </summary>
        public void ResetGame()
        {
            if (_game != null)
            {
                _game.Dispose();
                _game = null;
            }
            if (_room != null)
            {
                _room.Dispose();
                _room = null;
            }
        }

        public bool Disposed { get; private set; }

        /// <summary>
        /// Disposes the game and the room, which leaves the static registry.
        /// </summary>
        public void Dispose()
        {
            // The Disposed flag makes any later call return at once.
            if (Disposed) return;
            Disposed = true;

            _host = null;
            LevelReady.DisposeSafe();
            _connections.Dispose();
            _connections = null;

            ResetGame();
        }
    }
}
