using System;
using System.Diagnostics;

namespace GameCore.Tools
{
    /// <summary>
    /// The clock of one level. The game is driven by ticks on the shared tickStream (the client's
    /// LevelController sends one per frame, the server host from its loop); listeners take the lock
    /// on sync while subscribing, since the server ticks from its own thread. The timer reads the
    /// time itself, from clock: on each tick, before the other listeners, it sets deltaTime to the
    /// seconds since the previous tick and moves time on, so everything run during a tick
    /// (coroutines included) reads the same values. The delta sent with a tick is left to the
    /// listeners.
    /// </summary>
    public class GameTimer : IDisposable
    {
        public static readonly object sync = new object();
        public static readonly Stream<float> tickStream = new Stream<float>();

        private static readonly Stopwatch _realTime = Stopwatch.StartNew();

        /// <summary>
        /// Seconds on the clock that every timer and WaitForSecondsCoro reads: real time, unless a
        /// host drives the game on a clock of its own.
        /// </summary>
        public static Func<double> clock = () => _realTime.Elapsed.TotalSeconds;

        private double _start = clock();
        private readonly Cell<float> _time = new Cell<float>();
        private IDisposable _tickConnection;
        private double _lastTick;

        public GameTimer()
        {
            lock (sync)
            {
                _tickConnection = tickStream.Listen(Tick, Priority.ASAP);
            }
        }

        /// <summary>
        /// Seconds between the last two ticks.
        /// </summary>
        public float deltaTime { get; private set; }

        /// <summary>
        /// Seconds since start or Reset, as of the last tick.
        /// </summary>
        public ICell<float> time => _time;

        /// <summary>
        /// time in milliseconds; stamps match messages and state history.
        /// </summary>
        public uint timeInMiliseconds { get; private set; }

        /// <summary>
        /// Milliseconds since start or Reset, read now rather than at the last tick.
        /// </summary>
        public long stopwatchTimeFromStart => (long) ((clock() - _start) * 1000);

        private void Tick(float delta)
        {
            var now = clock() - _start;
            deltaTime = (float) (now - _lastTick);
            _lastTick = now;
            timeInMiliseconds = (uint) (now * 1000);
            _time.value = (float) now;
        }

        public void Reset()
        {
            _start = clock();
            _lastTick = 0;
            deltaTime = 0;
            timeInMiliseconds = 0;
            _time.value = 0;
        }

        public void Dispose()
        {
            lock (sync)
            {
                if (_tickConnection != null)
                {
                    _tickConnection.Dispose();
                    _tickConnection = null;
                }
            }
            _time.Dispose();
        }
    }
}
