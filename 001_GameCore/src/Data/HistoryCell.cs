/*
 * Exposes a read-only cell holding the state's recorded value from a moment in the past. It reads
 * server or client history depending on the server flag. It recomputes whenever average RTT, send
 * rate or that history changes, and pushes each new value to subscribers. In offline simulation it
 * takes the state as its input cell and sets up no history tracking.
 */
using System;
using GameCore.Tools;

namespace GameCore.Data
{
    /// <summary>
    /// Менять value нельзя.
    /// </summary>
    public class HistoryCell<T> : Cell<T>
    {
        public override T value
        {
            get { return Value; }
        }


        private ConnectionCollector _connections;
        private Func<T> _current;
        protected bool _getDirty;

        public HistoryCell(
            ICell<uint> averageRTTCell,
            ICell<uint> sendRateCell,
            Func<uint, uint, uint> pastFunction,
            GameInstanceState<T> state,
            GameTimer timer,
            bool server)
        {
            _connections = new ConnectionCollector();
            _getDirty = true;

            if (Config.IsOfflineSimulation)
            {
                SetInputCell(state);
                return;
            }

            if (server)
                _current = () => (T)state.GetServerHistoryValue(timer.timeInMiliseconds - pastFunction(averageRTTCell.value, sendRateCell.value));
            else
                _current = () => (T)state.GetClientHistoryValue(timer.timeInMiliseconds - pastFunction(averageRTTCell.value, sendRateCell.value));

            averageRTTCell.OnChanged(OnGetDirty, Priority.Max).AddTo(_connections);
            sendRateCell.OnChanged(OnGetDirty, Priority.Max).AddTo(_connections);

            if (server)
                state.ServerHistoryUpdated.Listen(OnGetDirty, Priority.Max).AddTo(_connections);
            else
                state.ClientHistoryUpdated.Listen(OnGetDirty, Priority.Max).AddTo(_connections);

            Value = _current();
        }

        private void OnGetDirty()
        {
            Value = _current();

            if (update != null)
                update.Send(Value);
        }

        public override void Dispose()
        {
            if (Disposed)
                return;

            _current = null;
            _connections.Dispose();
            _connections = null;

            base.Dispose();
        }
    }
}
