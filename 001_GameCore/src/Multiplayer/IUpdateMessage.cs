/*
 * Protobuf message that carries a timestamp and collects update and event infos. The infos are
 * reached through per-item callbacks and released through ClearAndDespawn.
 */
using System;
using Google.Protobuf;

namespace GameCore.Multiplayer
{
	public interface IUpdateMessage : IMessage
	{
		uint Timestamp { get; set; }
		void AddUpdate(IGameInstanceUpdateInfo updateInfo);
		void AddEvent(IGameEventInfo   eventInfo);
		void ForEachUpdate(Action<IGameInstanceUpdateInfo> action);
		void ForEachEvent(Action<IGameEventInfo> action);
		void ClearAndDespawn();
	}
}
