/*
 * Pooled per-instance update records that store values by integer slot, with one recycle stack per
 * Type. Get reuses a despawned record for that Type or creates one tied to this pool. Despawn
 * first zeroes the Mask of any nested update records held in the slots, then zeroes its own Mask
 * and InstanceId, and then pushes the record onto its Type's stack.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace GameCore.Multiplayer.Wrappers.Offline {
    public class GameInstanceUpdateInfo : IGameInstanceUpdateInfo {
        public class GameInstanceUpdateInfoPool : IGameInstanceUpdateInfoPool {
            private Dictionary<Type, Stack<IGameInstanceUpdateInfo>> _pools = new Dictionary<Type, Stack<IGameInstanceUpdateInfo>>(15);

            private Stack<IGameInstanceUpdateInfo> GetPool(Type type) {
                if (_pools.ContainsKey(type)) {
                    return _pools[type];
                }
                Stack<IGameInstanceUpdateInfo> pool = new Stack<IGameInstanceUpdateInfo>(20);
                _pools.Add(type, pool);
                return pool;
            }

            public IGameInstanceUpdateInfo Get(Type type) {
                var pool = GetPool(type);
                if (pool.Count > 0) {
                    return pool.Pop();
                }

                return new GameInstanceUpdateInfo(this, type);
            }

            public void Despawn(GameInstanceUpdateInfo info) {
                // Null is ignored. This also covers the interface overload when it receives an
                // object of another class and the cast gives null.
                if (info == null) return;

                info.ClearInnerInfos();
                info.Mask = 0;
                info.InstanceId = 0;

                var pool = GetPool(info._type);
                pool.Push(info);
            }

            public void Despawn(IGameInstanceUpdateInfo info) {
                Despawn(info as GameInstanceUpdateInfo);
            }
        }

        private GameInstanceUpdateInfoPool _pool;

        public int InstanceId { get; set; }

        public int Mask { get; set; }

        private Dictionary<int, object> _data = new Dictionary<int, object>(32);
        private Type _type;

        /// <summary>
        /// Slots that are missing read as null. A write either adds the slot or overwrites it.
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


        public GameInstanceUpdateInfo(GameInstanceUpdateInfoPool pool, Type type) {
            _pool = pool;
            _type = type;
        }

        /// <summary>
        /// Only slot values that are themselves GameInstanceUpdateInfo are touched, and only their
        /// Mask is zeroed. They stay in the slots and are not despawned.
        /// </summary>
        public void ClearInnerInfos() {
            foreach (var value in _data.Values) {
                var info = value as GameInstanceUpdateInfo;
                if (info == null) continue;

                info.Mask = 0;
            }
        }

        public void Despawn() {
            _pool.Despawn(this);
        }
    }
}
