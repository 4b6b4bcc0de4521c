/*
 * Matches waiting players into groups of four survivors and one maniac, and hands full groups off
 * to new game rooms. Every LobbyPlayer starts in its own LobbyGroup. CheckRooms merges groups
 * whose ranks are close and counts full groups down over successive calls. It then gives each
 * member a room token through JoinGroup and drops them from the list. CheckLimits trims maniacs
 * beyond five, and the other public methods add, remove, evict or count players. Most list access
 * takes the static sync lock, which one thread can re-enter, so the private helpers can lock again
 * while CheckRooms holds it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore.Data;
using GameCore.Tools;
using GameSimulation.Utils;

namespace GameSimulation.Core
{
    public class Lobby
    {
        private IGameHost _gameHost;
        private List<LobbyPlayer> _players = new List<LobbyPlayer>();
        private List<Map> _availableMaps;
        private bool _enabled = true;
        /// <summary>
        /// Actor numbers for generated bots count up from here, so the first bot gets 10001.
        /// </summary>
        private int _actorNr = 10000;

        public Lobby(IGameHost gameHost, List<Map> maps)
        {
            _gameHost = gameHost;
            _availableMaps = maps;
        }

        /// <summary>
        /// Static, so this one lock serialises every Lobby instance in the process.
        /// </summary>
        static readonly object sync = new object();

        public void AddPlayer(PlayerData player)
        {
            lock (sync)
            {
                // A userId that is already waiting is ignored, so repeated joins keep a single
                // entry; new players start with a match range of 3.
                if (_players.Any(lp => lp.Player.userId == player.userId))
                {
                    return;
                }
                _players.Add(new LobbyPlayer(player, 3));
            }
        }

        public void RemovePlayer(long userId)
        {
            lock (sync)
            {
                var player = _players.FirstMatch(lp => lp.Player.userId == userId);
                if (player == null)
                {
                    return;
                }
                _players.Remove(player);
                // Merged groups are shared by several players, so the player must also be detached
                // from its group, or the group's survivor and maniac counts would still include
                // it.
                player.Leave();
            }
        }

        public void TryLeave(long userId)
        {
            lock (sync)
            {
                var player = _players.FirstMatch(lp => lp.Player.userId == userId);
                if (player == null)
                {
                    return;
                }
                // Once the group has been started the player is committed to its room, and the
                // request is dropped without any reply.
                if (player.IsReady)
                {
                    return;
                }
                _players.Remove(player);
                player.Leave();
                // Only the leaving actor is told.
                _gameHost.BroadcastEvent(new List<int> { player.Player.actorNr }, Event.EventLobbyLeave, null);
            }
        }

        /// <summary>
        /// Turns CheckLimits and CheckRooms into no-ops; players can still be added, removed and
        /// counted.
        /// </summary>
        public void DisableLobby()
        {
            _enabled = false;
        }

        /// <summary>
        /// Runs only when userId is already waiting. It then offers 100 generated bots to
        /// AddPlayer, which drops any whose random userId repeats one already present, so fewer
        /// than 100 may join.
        /// </summary>
        public void FillRoom(long userId)
        {
            var player = _players.FirstMatch(lp => lp.Player.userId == userId);
            if (player == null)
            {
                return;
            }
            var random = new System.Random();
            for (var i = 0; i < 100; i++)
            {
                // Next(1, 6) yields 1 to 5, so about one bot in five takes the maniac branch, with
                // characterId 101 or 102; the others get 1 to 6.
                var maniac = random.Next(1, 6) < 2;
                AddPlayer(new PlayerData
                {
                    userId = random.Next(1, 10000),
                    characterId = maniac ? random.Next(101, 103) : random.Next(1, 7),
                    actorNr = ++_actorNr,
                    rank = random.Next(1, 101),
                    level = random.Next(1, 31),
                    username = maniac ? "Maniac" : "Survivor",
                    isFilled = true,
                    isBot = true,
                    ready = true
                });
            }
        }

        /// <summary>
        /// Walks the list in order, counting maniacs. The sixth and every later maniac gets a
        /// custom message with ForceQuit set and is removed, so at most five stay: with seven
        /// maniacs, the sixth and seventh go.
        /// </summary>
        public void CheckLimits()
        {
            if (!_enabled)
            {
                return;
            }
            lock (sync)
            {
                var maniacs = 0;
                for (var i = 0; i < _players.Count; i++)
                {
                    var p = _players[i];
                    if (p.Player.role == Role.Maniac)
                    {
                        maniacs++;
                        if (maniacs > 5)
                        {
                            _gameHost.BroadcastEvent(new List<int> { p.Player.actorNr }, Event.EventCustomMessage, new ServerCustomMessage
                            {
                                Title = "МНОГО МАНЬЯКОВ",
                                Description = "Зайди позже или поиграй выжившим",
                                ForceQuit = true
                            });
                            _players.Remove(p);
                            p.Leave();
                            // Removal shifts the next player into this index, so the index steps
                            // back to avoid skipping it.
                            i--;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One matchmaking tick in three passes. The first merges groups by rank, and the second
        /// sends each group its roster and counts full groups down. The third widens ranges and
        /// launches groups whose countdown has reached zero.
        /// </summary>
        public void CheckRooms()
        {
            if (!_enabled)
            {
                return;
            }
            lock (sync)
            {
                for (var i = 0; i < _players.Count; i++)
                {
                    var p1 = _players[i];
                    if (p1.Group.IsFilled || p1.Ignore)
                    {
                        continue;
                    }
                    for (var i2 = i + 1; i2 < _players.Count; i2++)
                    {
                        var p2 = _players[i2];
                        // A group that already pairs a maniac with survivors is never absorbed
                        // into another group.
                        if (p2.Group.IsFilled || p2.Ignore || p2.Group.HasBusyManiac)
                        {
                            continue;
                        }
                        // Two players match when their rank gap is below the sum of their ranges:
                        // ranks 40 and 45 with ranges 3 and 3 give 5 < 6 and merge, while ranks 40
                        // and 46 do not.
                        var delta = Math.Abs(p1.Player.rank - p2.Player.rank);
                        var range = p1.Range + p2.Range;
                        if (delta < range)
                        {
                            p1.Group.Absorb(p2.Group);
                            // Each match restarts the countdown at 3, and the second pass of the
                            // same call brings it to 2. A group that fills and is not matched
                            // again therefore launches on the third call.
                            p1.Group.StepsBeforeLaunch = 3;
                        }
                    }
                }
                // A merged group appears under several players, so each group is acknowledged and
                // counted down only once per call.
                var notifiedGroups = new List<LobbyGroup>();
                for (var i = 0; i < _players.Count; i++)
                {
                    var group = _players[i].Group;
                    if (notifiedGroups.Contains(group))
                    {
                        continue;
                    }
                    notifiedGroups.Add(group);
                    AcknowledgePlayers(group);
                    if (group.IsFilled)
                    {
                        group.StepsBeforeLaunch--;
                    }
                }
                for (var i = 0; i < _players.Count; i++)
                {
                    var p = _players[i];
                    if (p.Ignore)
                    {
                        continue;
                    }
                    // Runs for each non-ignored player on every call, so players who keep waiting
                    // slowly widen their rank range.
                    p.Upgrade();
                    if (!p.Group.IsFilled || 
                        p.Group.StepsBeforeLaunch > 0)
                    {
                        continue;
                    }
                    // Start marks the group ready, which makes TryLeave refuse; JoinGroup then
                    // removes every member from _players.
                    p.Group.Start();
                    JoinGroup(p.Group);
                    i--; //player has been removed, ensure foreach not skipping items
                }
            }
        }

        public void FillStats(StatsCache stats)
        {
            lock (sync)
            {
                stats.maniacsInLobby = _players.Count(pl => pl.Player.role == Role.Maniac);
                stats.survivorsInLobby = _players.Count(pl => pl.Player.role == Role.Survivor);
            }
        }

        /// <summary>
        /// The roster lists only non-ignored members, but every member's actor receives it, ignored
        /// ones included.
        /// </summary>
        private void AcknowledgePlayers(LobbyGroup group)
        {
            lock (sync)
            {
                var msg = new UpdateRoom();
                foreach (var pl in group.Players)
                {
                    if (pl.Ignore)
                    {
                        continue;
                    }
                    msg.Players.Add(new UpdateRoom.Types.PlayerData
                    {
                        UserId = pl.Player.userId,
                        CharacterId = pl.Player.characterId,
                        Rank = pl.Player.rank,
                        Level = pl.Player.level,
                        Name = pl.Player.username
                    });
                }                
                var actorsInGroup = group.Players.ConvertAll(pl => pl.Player.actorNr);
                _gameHost.BroadcastEvent(actorsInGroup, Event.EventUpdateRoom, msg);
            }
        }

        private void JoinGroup(LobbyGroup group)
        {
            lock (sync)
            {
                // Each launched group gets a fresh Room on a map drawn from _availableMaps, and
                // the room registers itself in Room's static registry.
                var map = _availableMaps.Random();
                var room = new Room(map);
                foreach (var player in group.Players)
                {
                    JoinPlayerToRoom(player.Player, room);
                    // Only _players changes here, so iterating group.Players stays valid.
                    _players.Remove(player);
                }
            }
        }

        /// <summary>
        /// Order matters here. The token embeds the lobby actorNr and the event is addressed to it,
        /// so both must happen before actorNr is cleared to -1. The room assigns a new actorNr
        /// later through UseGameToken.
        /// </summary>
        private void JoinPlayerToRoom(PlayerData player, Room room)
        {
            room.AddPlayer(player);
            var response = new JoinRoom
            {
                Token = room.GetGameToken(player),
                RoomId = room.RoomId,
                Map = (int)room.Map
            };
            _gameHost.BroadcastEvent(new List<int> { player.actorNr }, Event.EventJoinRoom, response);
            player.actorNr = -1;
        }
    }
}
