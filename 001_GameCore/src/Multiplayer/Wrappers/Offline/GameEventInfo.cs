/*
 * Keeps reusable event records that hold values by integer slot, and recycles them through a
 * nested pool that has one stack per Type. Get pops a spare record for that Type or builds a new
 * one tied to this pool. The record's Despawn hands it back to the same pool, which zeroes Mask
 * and InstanceId before pushing it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.Multiplayer.Wrappers.Offline {
    public class GameEventInfo : IGameEventInfo {
        public class GameEventInfoPool : IGameEventInfoPool {
            private Dictionary<Type, Stack<IGameEventInfo>> _pools = new Dictionary<Type, Stack<IGameEventInfo>>(15);

            /// <summary>
            /// The first time a Type is seen, this creates and registers an empty stack, so Get and
            /// Despawn never hit a missing key.
            /// </summary>
            private Stack<IGameEventInfo> GetPool(Type type) {
                if (_pools.ContainsKey(type)) {
                    return _pools[type];
                }
                Stack<IGameEventInfo> pool = new Stack<IGameEventInfo>(20);
                _pools.Add(type, pool);
                return pool;
            }

            public IGameEventInfo Get(Type type) {
                var pool = GetPool(type);
                if (pool.Count > 0) {
                    return pool.Pop();
                }

                return new GameEventInfo(this, type);
            }

            public void Despawn(GameEventInfo info) {
                // The stack is looked up by the record's own _type, so each record goes back to
                // the stack it was created for.
                var pool = GetPool(info._type);

                info.Mask = 0;
                info.InstanceId = 0;
                pool.Push(info);
            }

            public void Despawn(IGameEventInfo info) {
                Despawn(info as GameEventInfo);
            }
        }

        private GameEventInfoPool _pool;

        public int InstanceId { get; set; }

        public int Mask { get; set; }

        private Dictionary<int, object> _data = new Dictionary<int, object>(10);
        private Type _type;

        public GameEventType EventType { get; set; }

        /// <summary>
        /// Reading a slot that was never set gives null instead of throwing. Setting slot 3 twice
        /// leaves one entry that holds the second value.
        /// </summary>
        public object this[int index] {
            get {
                return _data.ContainsKey(index) ? _data[index] : null;
            }
            set {
                if (_data.ContainsKey(index))
                    _data[index] = value;
                else 
                    _data.Add(index, value);
            }
        }


        public GameEventInfo(GameEventInfoPool pool, Type type) {
            _pool = pool;
            _type = type;
        }


        public void Despawn() {
            _pool.Despawn(this);
        }
    }
}
