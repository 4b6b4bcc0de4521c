using System;
using System.Collections.Generic;
using GameCore.Net.Rest.Server;
using GameSimulation.Utils;
using Google.Protobuf;
using Photon.Hive.Plugin;
using static GameCore.Net.Rest.Server.Game.Types;

namespace GameSimulation.Plugins
{
    /// <summary>
    /// The server's IGameHost: events go to the room's actors through the Photon host (the content
    /// as the message's bytes, from the server, actor 0); match reports go to the game's backend.
    /// </summary>
    public class PluginGameHost : IGameHost
    {
        private readonly IPluginHost _host;
        private long _matchId;

        public PluginGameHost(IPluginHost host)
        {
            _host = host;
        }

        public void Log(string text)
        {
            Console.WriteLine(_host.GameId + ": " + text);
        }

        public void BroadcastEvent(byte evCode, IMessage message)
        {
            BroadcastEvent(null, evCode, message);
        }

        public void BroadcastEvent(IList<int> recieverActors, byte evCode, IMessage message)
        {
            var data = new Dictionary<byte, object> {{ParameterCode.CustomEventContent, message == null ? null : message.ToByteArray()}};
            _host.BroadcastEvent(recieverActors, 0, evCode, data, 0);
        }

        public void SendStartMatch(int map, Dictionary<long, int> characters, Action callback)
        {
            var request = new StartMatch {MapId = map};
            request.Characters.Add(characters);
            _matchId = GameServer.Call("startMatch", request, StateMatch.Parser).MatchId;
            callback();
        }

        public void SendAddItem(AddItem data)
        {
            Report("addItem", data);
        }

        public void SendUseItem(UseItem data)
        {
            Report("useItem", data);
        }

        public void SendOpenChest(OpenChest data)
        {
            Report("openChest", data);
        }

        public void SendMatchResults(List<Result.Types.MatchResult> results, Action callback)
        {
            var request = new Result {MatchId = _matchId};
            request.Results.Add(results);
            Report("result", request);
            callback();
        }

        /// <summary>
        /// A report the match doesn't wait for: a refusal (e.g. for a bot, whom the backend doesn't
        /// know) is logged and the match goes on.
        /// </summary>
        private void Report(string call, IMessage request)
        {
            try
            {
                GameServer.Call<StateUser>(call, request, null);
            }
            catch (InvalidOperationException e)
            {
                Log(e.Message);
            }
        }
    }
}
