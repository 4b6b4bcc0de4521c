/*
 * Host contract that extends IConsole logging. It broadcasts protobuf messages with an event code,
 * either to every actor or to a listed set of actors. It also sends match start, item use and
 * addition, chest opening and match results, with callbacks on the start and results calls.
 */
using static GameCore.Net.Rest.Server.Game;
using static GameCore.Net.Rest.Server.Game.Types;
using Google.Protobuf;
using System;
using System.Collections.Generic;

namespace GameSimulation.Utils
{
	public interface IGameHost : IConsole
	{
		void BroadcastEvent(byte evCode, IMessage message);
		void BroadcastEvent(IList<int> recieverActors, byte evCode, IMessage message);

		void SendStartMatch(int map, Dictionary<long,int> characters, Action callback);
		void SendAddItem(AddItem data);
		void SendUseItem(UseItem data);
		void SendOpenChest(OpenChest data);

		void SendMatchResults(List<Result.Types.MatchResult> results, Action callback);
	}
}
