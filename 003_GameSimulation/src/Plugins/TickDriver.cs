using System.Collections.Generic;
using GameCore.Tools;
using Photon.Hive.Plugin;

namespace GameSimulation.Plugins
{
    /// <summary>
    /// The one driver of GameTimer.tickStream for every game room of the server (the stream is
    /// shared, so a timer per room would tick each match once per room): a timer on one live game
    /// room sends the tick; when that room closes, the next live one takes it over.
    /// </summary>
    public static class TickDriver
    {
        public const int PeriodMs = 50;

        private static readonly List<IPluginHost> _rooms = new List<IPluginHost>();
        private static IPluginHost _driver;
        private static object _timer;

        public static void Attach(IPluginHost room)
        {
            _rooms.Add(room);
            if (_driver == null)
                Start(room);
        }

        public static void Detach(IPluginHost room)
        {
            _rooms.Remove(room);
            if (_driver != room)
                return;
            _driver.StopTimer(_timer);
            _driver = null;
            if (_rooms.Count > 0)
                Start(_rooms[0]);
        }

        private static void Start(IPluginHost room)
        {
            _driver = room;
            _timer = room.CreateTimer(Tick, PeriodMs, PeriodMs);
        }

        private static void Tick()
        {
            lock (GameTimer.sync)
            {
                GameTimer.tickStream.Send(PeriodMs / 1000f);
            }
        }
    }
}
