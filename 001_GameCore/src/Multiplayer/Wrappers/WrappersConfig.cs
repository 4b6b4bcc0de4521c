/*
 * Holds the process-wide pools for update messages, update records and event records, exposed
 * through their interfaces. The static constructor fills them on first use. Switching Online from
 * true to false replaces all three with fresh offline pools.
 */
using GameCore.Multiplayer.Wrappers.Offline;
using UnityEngine;

namespace GameCore.Multiplayer.Wrappers {
    public static class WrappersConfig {
        private static bool _online;

        public static bool Online {
            get { return _online; }
            set {
                // Assigning the current value does nothing. Because _online starts false, setting
                // false first keeps the pools built by the static constructor.
                if (_online == value) return;
                _online = value;

                if (!value)
                    BindOffline();
            }
        }

        static WrappersConfig() {
            if (UpdateMessagePool == null)
                UpdateMessagePool = new Offline.UpdateStateMessage.UpdateStateMessagePool();

            if (UpdateInfoPool == null)
                UpdateInfoPool = new Offline.GameInstanceUpdateInfo.GameInstanceUpdateInfoPool();

            if (EventInfoPool == null)
                EventInfoPool = new Offline.GameEventInfo.GameEventInfoPool();
        }

        /// <summary>
        /// Records already handed out keep a reference to the pool that made them, so their Despawn
        /// returns them to that old pool.
        /// </summary>
        private static void BindOffline() {
            UpdateMessagePool = new Offline.UpdateStateMessage.UpdateStateMessagePool();

            UpdateInfoPool = new Offline.GameInstanceUpdateInfo.GameInstanceUpdateInfoPool();

            EventInfoPool = new Offline.GameEventInfo.GameEventInfoPool();
        }

        public static IUpdateMessagePool UpdateMessagePool { get; private set; }

        public static IGameInstanceUpdateInfoPool UpdateInfoPool { get; private set; }

        public static IGameEventInfoPool EventInfoPool { get; private set; }


    }
}
