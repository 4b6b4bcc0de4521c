/*
 * Runs one matchmaking room. Creating the room sets up backend access, builds a Lobby over every
 * Map value and starts a repeating timer. Each joining actor, the creator included, is looked up
 * in the backend by the userId in its properties and handed to the Lobby. Actor numbers are mapped
 * to user ids, because the Lobby works by user id while events and leaves carry only the actor
 * number. The timer's Tick drives the Lobby and adds its counts to a cache, which is sent and
 * cleared once enough samples have built up.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameCore.Data;
using GameCore.Tools;
using GameSimulation.Core;
using Photon.Hive.Plugin;
using static GameCore.Net.Rest.Server.Game.Types;

namespace GameSimulation.Plugins
{
    /// <summary>
    /// The plugin of the room "Lobby": one Lobby over the maps, fed with the players who join and
    /// ticked by a timer that checks the limits and makes rooms; client event 1 leaves the queue,
    /// 2 fills it with bots. Every StatsPeriod ticks the averaged stats go to the backend.
    /// </summary>
    public class MatchmakingPlugin : PluginBase
    {
        /// <summary>
        /// Used as both the first delay and the period, so the first tick comes one second after
        /// the room is created.
        /// </summary>
        public const int CheckPeriodMs = 1000;
        /// <summary>
        /// Counted in ticks: at one tick per second, a stats report goes out about once a minute.
        /// </summary>
        public const int StatsPeriod = 60;

        private Lobby _lobby;
        /// <summary>
        /// Filled by Join and emptied by OnLeave; the raised events use it to find the user id
        /// behind their actor number.
        /// </summary>
        private readonly Dictionary<int, long> _userIds = new Dictionary<int, long>();
        /// <summary>
        /// Running sums over the ticks since the last report, and _samples counts those ticks.
        /// </summary>
        private StatsCache _stats = new StatsCache();
        private int _samples;

        public override string Name => "MatchmakingPlugin";

        public override void OnCreateGame(ICreateGameCallInfo info)
        {
            // Must come before Join, which asks the backend for the user, just as the Lobby must
            // exist before Join adds to it.
            GameServer.Init();
            _lobby = new Lobby(new PluginGameHost(PluginHost), EnumUtil.GetValues<Map>().ToList());
            PluginHost.CreateTimer(Tick, CheckPeriodMs, CheckPeriodMs);
            Join(info, info.ActorProperties);
        }

        public override void OnJoin(IJoinGameCallInfo info)
        {
            Join(info, info.ActorProperties);
        }

        /// <summary>
        /// The client names itself and its character; its rank, level and items come from the
        /// backend.
        /// </summary>
        private void Join(ICallInfo info, Hashtable properties)
        {
            var userId = Convert.ToInt64(properties["userId"]);
            var characterId = Convert.ToInt32(properties["character"]);
            var user = GameServer.GetUserInfo(userId);
            var character = user.Characters[characterId];
            _userIds[info.ActorNr] = userId;
            _lobby.AddPlayer(new PlayerData
            {
                actorNr = info.ActorNr,
                userId = userId,
                username = user.Name,
                characterId = characterId,
                rank = character.Rank,
                level = character.Level,
                skillLevel = character.SkillLevel,
                items = character.Items.Select(item => new ItemSlot {item = item.Id, count = item.Count}).ToList(),
                dailyGold = user.DailyGold,
                isFilled = true
            });
            // The join goes on only after the player is in the Lobby.
            info.Continue();
        }

        public override void OnRaiseEvent(IRaiseEventCallInfo info)
        {
            switch (info.EvCode)
            {
                case 1:
                    _lobby.TryLeave(_userIds[info.ActorNr]);
                    break;
                case 2:
                    _lobby.FillRoom(_userIds[info.ActorNr]);
                    break;
            }
            // Both client events are handled here alone, so they are not relayed to the room's
            // other actors.
            info.Cancel();
        }

        public override void OnLeave(ILeaveGameCallInfo info)
        {
            long userId;
            if (_userIds.TryGetValue(info.ActorNr, out userId))
            {
                _lobby.RemovePlayer(userId);
                _userIds.Remove(info.ActorNr);
            }
            info.Continue();
        }

        public override void OnCloseGame(ICloseGameCallInfo info)
        {
            _lobby.DisableLobby();
            info.Continue();
        }

        private void Tick()
        {
            _lobby.CheckLimits();
            _lobby.CheckRooms();

            var sample = new StatsCache();
            _lobby.FillStats(sample);
            _stats.maniacsInLobby += sample.maniacsInLobby;
            _stats.survivorsInLobby += sample.survivorsInLobby;
            _stats.currentRooms += Room.CountRooms;
            _stats.currentPlayers += Room.CountPlayersInRooms;
            // Ticks 1 to 59 only add to the sums; on the 60th tick the sums of 60 samples are
            // exported along with that count of 60.
            if (++_samples < StatsPeriod) return;
            var stats = new Stats();
            stats.Stats_.Add(_stats.Export(_samples));
            GameServer.Call<Stats>("stats", stats, null);
            // A fresh cache and count make each report cover only its own period.
            _stats = new StatsCache();
            _samples = 0;
        }
    }
}
