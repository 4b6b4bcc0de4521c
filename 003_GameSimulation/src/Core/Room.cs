/*
 * Represents one game room for four survivors and a maniac, and keeps every live room in a static
 * dictionary keyed by RoomId so other code can find it by id. The lobby adds players and reserves
 * one token per player, mapped to its userId. A reconnecting client presents that token to
 * UseGameToken, which binds its new actorNr, and PlayerReady then flags it. RoomState derives the
 * lifecycle from the player count, the ready flags and Start, and Dispose takes the room out of
 * the registry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore.Data;
using GameCore.Tools;

namespace GameSimulation.Core
{
    public class Room
    {
        private static readonly Dictionary<string, Room> _roomsByRoomId = new Dictionary<string, Room>();
        private bool _started = false;
        private static int Count = 0;

        public static Room GetRoomByRoomId(string roomId)
        {
            return _roomsByRoomId.ContainsKey(roomId) ? _roomsByRoomId[roomId] : null;
        }

        public static int CountRooms { get { return _roomsByRoomId.Count; } }

        /// <summary>
        /// Counts only players flagged ready, summed over every registered room.
        /// </summary>
        public static int CountPlayersInRooms { get { return _roomsByRoomId.Sum(entry => entry.Value.players.Count(pl => pl.ready)); } }

        private Dictionary<Role, int> slots = new Dictionary<Role, int>
        {
            { Role.Survivor, 4 },
            { Role.Maniac, 1 }
        };

        public string RoomId { get; private set; }

        public Map Map { get; private set; }

        public List<PlayerData> players { get { return _players; } }

        public bool HasSlot(Role role)
        {
            return _players.Count(pl => pl.role == role) < slots[role];
        }

        public bool IsFull
        {
            // Five is the sum of the slots, so a room filled through AddPlayer is full at exactly
            // four survivors and one maniac.
            get { return _players.Count == 5; }
        }

        public RoomState RoomState
        {
            get
            {
                // Started takes precedence over every other state. Otherwise a room under five
                // players is WaitingForJoin, and a full room is Ready only once no player is left
                // unready.
                if (_started)
                {
                    return RoomState.Started;
                }
                if (!IsFull)
                {
                    return RoomState.WaitingForJoin;
                }
                return _players.FirstMatch(pl => !pl.ready) == null
                    ? RoomState.Ready
                    : RoomState.WaitingForReady;
            }
        }

        private readonly List<PlayerData> _players = new List<PlayerData>();
        private readonly Dictionary<string, long> _reservedTokens = new Dictionary<string, long>();

        public Room(Map map)
        {
            Map = map;
            // The static counter is appended to a fresh GUID, giving 32 hex digits followed by a
            // number.
            RoomId = Guid.NewGuid().ToString("N") + (++Count);
            _roomsByRoomId.Add(RoomId, this);
        }

        public void Dispose()
        {
            _roomsByRoomId.Remove(RoomId);
            _players.Clear();
            _reservedTokens.Clear();
        }

        public bool AddPlayer(PlayerData player)
        {
            if (_players.FirstMatch(pl => pl.userId == player.userId) != null)
            { //user is already in list
                return false;
            }
            if (!HasSlot(player.role))
            {
                return false;
            }
            _players.Add(player);
            return true;
        }

        public void RemovePlayer(long userId)
        {
            var player = _players.FirstMatch(pl => pl.userId == userId);
            if (player == null)
            {
                return;
            }
            _players.Remove(player);
        }

        public string GetGameToken(PlayerData player)
        {
            // Dictionary.Add throws on a repeated key, and the fresh GUID prefix keeps each token
            // distinct.
            var token = Guid.NewGuid().ToString("N") + player.actorNr;
            _reservedTokens.Add(token, player.userId);
            return token;
        }

        public bool UseGameToken(string token, int actorNr)
        {
            if (!_reservedTokens.ContainsKey(token))
            {
                return false;
            }
            // The token resolves to a userId, and that room player takes the caller's actorNr,
            // which PlayerReady later matches on.
            var player = _players.FirstMatch(pl => pl.userId == _reservedTokens[token]);
            if (player == null)
            {
                return false;
            }
            player.actorNr = actorNr;
            return true;
        }

        public void PlayerReady(int actorNr)
        {
            var player = _players.FirstMatch(pl => pl.actorNr == actorNr);
            if (player == null)
            {
                return;
            }
            player.ready = true;
        }

        public void Start()
        {
            _started = true;
        }
    }
}
