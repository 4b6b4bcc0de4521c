/*
 * Runs IEnumerator routines cooperatively: each Update advances every registered routine by one
 * step, and a routine that yields a Coro is held until that Coro reports finished. Routines are
 * kept as Coro wrappers in one list that start, stop, update and dispose all share.
 */
using System;
using System.Collections.Generic;
using System.Collections;

namespace GameCore.Tools
{
    public class RoutineScheduler : IDisposable
    {
        private bool _disposed = false;
        public bool Disposed
        {
            get { return this._disposed; }
            private set { this._disposed = value; }
        }
        /// <summary>
        /// The routine is not advanced here; its first step runs on the next Update.
        /// </summary>
        public Coro StartCoroutine(IEnumerator routine)
        {
            var coro = new Coro(routine);
            coroutines.Add(coro);
            return coro;
        }
        public void StopCoroutine(IEnumerator routine)
        {
            var coro = coroutines.FirstMatch(coro2 => coro2.routine == routine);
            if (coro != null)
            {
                coroutines.Remove(coro);
            }
        }
        public void StopCoroutine(Coro coroutine)
        {
            if (coroutine != null && coroutines.Contains(coroutine))
            {
                coroutines.Remove(coroutine);
            }
        }
        public void Clear()
        {
            // Iterates over a copy because StopCoroutine removes from the list being walked.
            new List<Coro>(coroutines).ForEach(StopCoroutine);
            coroutines.Clear();
        }
        public void Update()
        {
            if (this.Disposed) return;

            for (int i = 0; i < coroutines.Count; i++)
            {
                var coro = coroutines[i];
                if(coro == null)continue;
                // A yielded Coro becomes the wait target, and the routine is not stepped until
                // that Coro is finished. Once it is, Return is called on it and stepping resumes
                // within the same Update.
                if (coro.routine != null && (coro.routine.Current is Coro))
                    coro.WaitForCoro = (coro.routine.Current as Coro);
                if (coro.WaitForCoro != null)
                {
                    if (coro.WaitForCoro.finished)
                    {
                        coro.WaitForCoro.Return();
                        coro.WaitForCoro = null;
                    }
                }
                if (coro.WaitForCoro == null)
                {
                    if (coro.routine != null && coro.routine.MoveNext())
                    {
                        coro.isFinished = false;
                    }
                    else
                    {
                        // Stepping the index back keeps the loop from skipping the routine that
                        // shifted into this slot.
                        if (coroutines.Remove(coro)) i--;
                        coro.isFinished = true;
                    }

                }
            }

        }
        List<Coro> coroutines = new List<Coro>();

        public void Dispose()
        {
            if (this.Disposed) return;
            // After this the list is null and Update returns at once, so Dispose is meant to be
            // the last call.
            this.Disposed = true;

            foreach (var coro in this.coroutines)
            {
                if (coro != null)
                {
                    coro.Dispose();
                }
            }
            this.coroutines.Clear();
            this.coroutines = null;
        }
    }
}
