using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameCore.Data;
using GameSimulation.Core;
using GameSimulation.Utils;
using Photon.Hive.Plugin;
using UnityEngine;

namespace GameSimulation.Plugins
{
    /// <summary>
    /// The plugin of a game room, named after the room id the lobby gave: it binds a Simulation to
    /// the lobby's Room and lets in the players who hold its tokens. The match starts once every
    /// player is ready (event 101); 105 ends it for the sender, 107 asks for a full update, and the
    /// inputs (NetEventCodes) go to the Simulation. Client events are never relayed.
    /// </summary>
    public class GameCorePlugin : PluginBase
    {
        private Simulation _simulation;
        private PluginGameHost _host;
        private readonly Dictionary<int, long> _userIds = new Dictionary<int, long>();

        public override string Name => "GameCorePlugin";

        public override void OnCreateGame(ICreateGameCallInfo info)
        {
            var aiConfig = GameServer.Init();
            _host = new PluginGameHost(PluginHost);
            _simulation = new Simulation(_host, TickDriver.PeriodMs);
            _simulation.Init(aiConfig);
            if (!_simulation.RestoreRoom(PluginHost.GameId))
            {
                info.Fail("Unknown room " + PluginHost.GameId);
                return;
            }
            TickDriver.Attach(PluginHost);
            Join(info, info.ActorProperties);
        }

        public override void OnJoin(IJoinGameCallInfo info)
        {
            Join(info, info.ActorProperties);
        }

        /// <summary>
        /// A player joins with the token the lobby gave; once the match runs, only a player who is
        /// still in it comes back.
        /// </summary>
        private void Join(ICallInfo info, Hashtable properties)
        {
            var userId = Convert.ToInt64(properties["userId"]);
            if (_simulation.Started && !_simulation.CheckPlayerCanJoin(userId) || !_simulation.JoinRoom((string) properties["token"], info.ActorNr))
            {
                info.Fail("Bad token");
                return;
            }
            _userIds[info.ActorNr] = userId;
            info.Continue();
        }

        public override void OnRaiseEvent(IRaiseEventCallInfo info)
        {
            var actorNr = info.ActorNr;
            var data = info.Data as byte[];
            switch (info.EvCode)
            {
                case 101:
                    _simulation.PlayerReady(actorNr);
                    if (!_simulation.Started && _simulation.CheckRoom())
                        StartMatch();
                    break;
                case 105:
                    _simulation.PlayerEndGame(actorNr);
                    break;
                case 107:
                    _simulation.ForceUpdate(actorNr);
                    break;
                case (byte) NetEventCodes.Move:
                    _simulation.GameMoveInput(actorNr, MoveInput.Parser.ParseFrom(data));
                    break;
                case (byte) NetEventCodes.UseAbility:
                    _simulation.GameUseAbilityInput(actorNr, UseAbilityInput.Parser.ParseFrom(data));
                    break;
                case (byte) NetEventCodes.CancelAbility:
                    _simulation.GameCancelAbilityInput(actorNr, CancelAbilityInput.Parser.ParseFrom(data));
                    break;
                case (byte) NetEventCodes.InspectPlayer:
                    _simulation.GameInpectPlayerInput(actorNr, InspectPlayerInput.Parser.ParseFrom(data));
                    break;
                case (byte) NetEventCodes.MakeEmotion:
                    _simulation.GameEmotionInput(actorNr, EmotionInput.Parser.ParseFrom(data));
                    break;
            }
            info.Cancel();
        }

        /// <summary>
        /// The backend opens the match; then the level of the room's map is built and started, and
        /// the match sends its Init to every player.
        /// </summary>
        private void StartMatch()
        {
            var map = (Map) Enum.Parse(typeof(Map), _simulation.Map);
            var characters = _simulation.GetPlayers().ToDictionary(player => player.userId, player => player.characterId);
            _host.SendStartMatch((int) map, characters, () =>
            {
                _simulation.StartGame(JsonUtility.FromJson<LevelData>(GameServer.ReadResource("levels/" + map + ".json")));
                _simulation.StartGame();
            });
        }

        /// <summary>
        /// Only a player who leaves for good leaves the match; a dropped one may rejoin.
        /// </summary>
        public override void OnLeave(ILeaveGameCallInfo info)
        {
            long userId;
            if (!info.IsInactive && _userIds.TryGetValue(info.ActorNr, out userId))
                _simulation.LeaveRoom(userId);
            info.Continue();
        }

        public override void OnCloseGame(ICloseGameCallInfo info)
        {
            TickDriver.Detach(PluginHost);
            _simulation.ResetGame();
            _simulation.Dispose();
            info.Continue();
        }
    }
}
