using System.Collections.Generic;

namespace GameCore.Tools
{
    /// <summary>
    /// A wait of a number of seconds on GameTimer.clock, counted from the moment it is made; it
    /// needs no engine and no tick. Yield it from a routine run by a RoutineScheduler: the routine resumes on the
    /// first scheduler update after the time has passed. Instances are pooled: Wait takes one and
    /// the scheduler gives it back through Return.
    /// </summary>
    public class WaitForSecondsCoro : Coro
    {
        private static readonly object sync = new object();
        private static readonly Stack<WaitForSecondsCoro> _pool = new Stack<WaitForSecondsCoro>();

        private double _end;

        public static WaitForSecondsCoro Wait(float seconds)
        {
            WaitForSecondsCoro coro;
            lock (sync)
            {
                coro = _pool.Count > 0 ? _pool.Pop() : new WaitForSecondsCoro();
            }
            coro._end = GameTimer.clock() + seconds;
            return coro;
        }

        public override bool finished => GameTimer.clock() >= _end;

        public override void Return()
        {
            lock (sync)
            {
                _pool.Push(this);
            }
        }
    }
}
