/*
 * Game host given to the local Simulation. Log lines go to the Unity console. Broadcast events are
 * serialized to protobuf bytes and passed to the static OnEventCall delegate, which
 * OfflineMultiplayer sets in Connect and clears in Dispose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using GameCore.Common;
using GameCore.Data;
using static GameCore.Net.Rest.Server.Game.Types;
using GameSimulation.Core;
using GameSimulation.Utils;
using UnityEngine;
using Google.Protobuf;
using Random = UnityEngine.Random;


namespace GameCore.Multiplayer {
	public class GameHost : IGameHost, IConsole {
		/// <summary>
		/// Receives the event code and a byte[] payload; OfflineMultiplayer.OnEventCall casts the
		/// content back to byte[] before parsing it.
		/// </summary>
		public static Action<byte, object> OnEventCall;

		public void Log(string text) {
			Debug.Log(text);
		}

		public void BroadcastEvent(byte evCode, IMessage message) {
			OnEventCall(evCode, message.ToByteArray());
		}

		public void BroadcastEvent(IList<int> recieverActors, byte evCode, IMessage message) {
			OnEventCall(evCode, message.ToByteArray());
		}

		public void SendStartMatch(int map, Dictionary<long, int> characters, Action callback) {
		}

		public void SendAddItem(AddItem data) {
		}

		public void SendUseItem(UseItem data) {
		}

		public void SendOpenChest(OpenChest data) {
		}

		public void SendMatchResults(List<Net.Rest.Server.Game.Types.Result.Types.MatchResult> results, Action callback) {
		}
	}
}
