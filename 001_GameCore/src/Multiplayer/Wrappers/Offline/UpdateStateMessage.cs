/*
 * Bundles update and event records into one pooled message that carries a Timestamp. Callers fill
 * it with AddUpdate and AddEvent and read it back with ForEachUpdate and ForEachEvent.
 * ClearAndDespawn then despawns every held record into its own pool, empties both lists and
 * returns the message for Get to hand out again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.Multiplayer.Wrappers.Offline {
    public partial class UpdateStateMessage : IUpdateMessage {
        public class UpdateStateMessagePool : IUpdateMessagePool {
            private Stack<UpdateStateMessage> _pool = new Stack<UpdateStateMessage>(20);

            public IUpdateMessage Get() {
                if (_pool.Count > 0) {
                    return _pool.Pop();
                }
                return new UpdateStateMessage(this);
            }

            /// <summary>
            /// Pushes the message as it is; ClearAndDespawn has already emptied the lists.
            /// </summary>
            public void Despawn(UpdateStateMessage msg) {
                _pool.Push(msg);
            }
        }

        private UpdateStateMessagePool _pool;
        public uint Timestamp { get; set; }

        private List<IGameInstanceUpdateInfo> _updates = new List<IGameInstanceUpdateInfo>(30);
        private List<IGameEventInfo> _events = new List<IGameEventInfo>(30);

        public UpdateStateMessage(UpdateStateMessagePool pool) {
            _pool = pool;
        }

        public void AddUpdate(IGameInstanceUpdateInfo updateInfo) {
            _updates.Add(updateInfo);
        }

        public void AddEvent(IGameEventInfo eventInfo) {
            _events.Add(eventInfo);
        }

        public void ForEachUpdate(System.Action<IGameInstanceUpdateInfo> action) {
            foreach (var update in _updates) 
                action(update);
        }

        public void ForEachEvent(System.Action<IGameEventInfo> action) {
            foreach (var evt in _events) 
                action(evt);
        }

        public void ClearAndDespawn() {
            // Records are despawned before the lists are cleared, because clearing first would
            // drop the references and keep the records out of their pools.
            ForEachUpdate(u => u.Despawn());
            _updates.Clear();

            ForEachEvent(e => e.Despawn());
            _events.Clear();

            _pool.Despawn(this);
        }
    }
}
