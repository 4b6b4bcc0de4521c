using System;
using System.Collections;

namespace GameCore.Tools
{
    /// <summary>
    /// A coroutine run by a RoutineScheduler, and the base of what a routine can wait on. The
    /// scheduler steps routine once per Update; when routine yields a Coro, the scheduler holds it
    /// in WaitForCoro, resumes only after it reports finished, and then hands it back with Return.
    /// A Coro from StartCoroutine is finished once its routine has run to the end, so a routine
    /// can wait for another.
    /// </summary>
    public class Coro : IDisposable
    {
        public IEnumerator routine;
        public Coro WaitForCoro;
        public bool isFinished;

        public Coro(IEnumerator routine)
        {
            this.routine = routine;
        }

        protected Coro()
        {
        }

        public virtual bool finished => isFinished;

        /// <summary>
        /// Called by the scheduler once the wait is over; waits that are reused go back to their
        /// pool here.
        /// </summary>
        public virtual void Return()
        {
        }

        public virtual void Dispose()
        {
            routine = null;
            WaitForCoro = null;
            isFinished = true;
        }
    }
}
