/*
 * Pooled event record that holds an instance id, a mask, an event type and index-addressed object
 * values.
 */
using GameCore;
using UnityEngine;

namespace GameCore.Multiplayer
{
	public interface IGameEventInfo
	{
		int      InstanceId { get; set; }
		int      Mask { get; set; }
		GameEventType EventType { get; set; }
		object this[int index] { get; set; }

		void Despawn();
	}
}
