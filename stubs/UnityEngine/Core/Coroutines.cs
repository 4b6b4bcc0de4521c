// Stand-in for the Unity engine: coroutines (Coroutine and the yield instructions, resumed by the frame
// loop in Unity's order), AsyncOperation, and the Invoke timers of MonoBehaviour.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    /// <summary>Resumes the coroutine once the given seconds of scaled game time have passed.</summary>
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    /// <summary>Resumes the coroutine at the end of the frame, after LateUpdate.</summary>
    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    /// <summary>A wait that the coroutine runs as a nested routine: it yields a frame while keepWaiting holds.</summary>
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext()
        {
            return keepWaiting;
        }

        public virtual void Reset()
        {
        }
    }

    /// <summary>Waits for unscaled time (the loop's real-time clock), whatever Time.timeScale is.</summary>
    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        private readonly float _waitUntil;

        public WaitForSecondsRealtime(float time)
        {
            _waitUntil = Time.realtimeSinceStartup + time;
        }

        public override bool keepWaiting
        {
            get { return Time.realtimeSinceStartup < _waitUntil; }
        }
    }

    /// <summary>Work done in the background (a web request); a coroutine that yields it waits until isDone.</summary>
    public class AsyncOperation : YieldInstruction
    {
        /// <summary>The background work; the frame loop completes the operation on its own thread once this ends.</summary>
        internal Task work;

        public bool isDone { get; private set; }
        /// <summary>
        /// Progress jumps from 0 to 1 only at completion, while Unity's reports values in between
        /// as the operation runs.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0f; } }
        /// <summary>
        /// A handler added after Complete has run is never called here, while Unity calls a handler
        /// at once when it is added to an operation that is already done.
        /// </summary>
        public event Action<AsyncOperation> completed;

        internal void Complete()
        {
            OnComplete();
            isDone = true;
            completed?.Invoke(this);
        }

        /// <summary>Publishes what the background work produced, on the loop's thread.</summary>
        internal virtual void OnComplete()
        {
        }
    }

    /// <summary>A running coroutine: a stack of routines (a yielded IEnumerator runs nested) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        private enum Wait
        {
            NextFrame,
            Seconds,
            EndOfFrame,
            Other
        }

        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        private readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        private Wait _wait;
        private int _yieldFrame;
        private float _resumeAt;
        private Coroutine _waitCoroutine;
        private AsyncOperation _waitOperation;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            _stack.Push(routine);
        }

        internal bool ReadyInFrame
        {
            get
            {
                if (done)
                    return false;
                switch (_wait)
                {
                    case Wait.NextFrame:
                        return Time.frameCount > _yieldFrame;
                    case Wait.Seconds:
                        return Time.frameCount > _yieldFrame && Time.time >= _resumeAt;
                    case Wait.Other:
                        return _waitCoroutine != null ? _waitCoroutine.done : _waitOperation.isDone;
                    default:
                        return false;
                }
            }
        }

        internal bool ReadyAtEndOfFrame
        {
            get { return !done && _wait == Wait.EndOfFrame; }
        }

        /// <summary>Runs the routine to its next yield and notes what that yield waits for.</summary>
        internal void Advance()
        {
            while (!done)
            {
                var top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    Coroutines.Finish(this);
                    return;
                }
                if (done)
                    return;
                if (!moved)
                {
                    _stack.Pop();
                    if (_stack.Count == 0)
                    {
                        Coroutines.Finish(this);
                        return;
                    }
                    continue;
                }
                var current = top.Current;
                _yieldFrame = Time.frameCount;
                _waitCoroutine = null;
                _waitOperation = null;
                if (current is IEnumerator)
                {
                    _stack.Push((IEnumerator)current);
                    continue;
                }
                if (current is Coroutine)
                {
                    if (((Coroutine)current).done)
                        continue;
                    _waitCoroutine = (Coroutine)current;
                    _wait = Wait.Other;
                }
                else if (current is AsyncOperation)
                {
                    if (((AsyncOperation)current).isDone)
                        continue;
                    _waitOperation = (AsyncOperation)current;
                    _wait = Wait.Other;
                }
                else if (current is WaitForSeconds)
                {
                    _resumeAt = Time.time + ((WaitForSeconds)current).seconds;
                    _wait = Wait.Seconds;
                }
                else if (current is WaitForEndOfFrame)
                {
                    _wait = Wait.EndOfFrame;
                }
                else
                {
                    // null, or anything else (yield return 0): the next frame.
                    _wait = Wait.NextFrame;
                }
                return;
            }
        }
    }

    internal static class Coroutines
    {
        private static readonly List<Coroutine> _running = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var coroutine = new Coroutine(owner, routine);
            _running.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        internal static void Finish(Coroutine coroutine)
        {
            coroutine.done = true;
            _running.Remove(coroutine);
        }

        internal static void Stop(MonoBehaviour owner, Coroutine coroutine)
        {
            if (coroutine != null && coroutine.owner == owner)
                Finish(coroutine);
        }

        internal static void Stop(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var coroutine in _running.Where(c => c.owner == owner && c.routine == routine).ToArray())
                Finish(coroutine);
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            for (int i = _running.Count - 1; i >= 0; i--)
            {
                if (i < _running.Count && _running[i].owner == owner)
                    Finish(_running[i]);
            }
        }

        internal static void ResumeFrame()
        {
            foreach (var coroutine in _running.ToArray())
                if (coroutine.ReadyInFrame)
                    coroutine.Advance();
        }

        internal static void ResumeEndOfFrame()
        {
            foreach (var coroutine in _running.ToArray())
                if (coroutine.ReadyAtEndOfFrame)
                    coroutine.Advance();
        }

        internal static void Clear()
        {
            foreach (var coroutine in _running)
                coroutine.done = true;
            _running.Clear();
        }
    }

    /// <summary>The pending Invoke / InvokeRepeating calls.</summary>
    internal static class Invocations
    {
        private sealed class Invocation
        {
            public MonoBehaviour owner;
            public string method;
            public float due;
            public float repeatRate;
        }

        private static readonly List<Invocation> _pending = new List<Invocation>();

        internal static void Add(MonoBehaviour owner, string method, float time, float repeatRate)
        {
            _pending.Add(new Invocation { owner = owner, method = method, due = Time.time + time, repeatRate = repeatRate });
        }

        internal static void Cancel(MonoBehaviour owner, string method)
        {
            _pending.RemoveAll(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        internal static bool IsInvoking(MonoBehaviour owner, string method)
        {
            return _pending.Any(i => i.owner == (object)owner && (method == null || i.method == method));
        }

        internal static void RunDue()
        {
            foreach (var invocation in _pending.ToArray())
            {
                if (invocation.due > Time.time || !_pending.Contains(invocation))
                    continue;
                if (invocation.owner.destroyed)
                {
                    _pending.Remove(invocation);
                    continue;
                }
                if (invocation.repeatRate > 0f)
                    invocation.due += invocation.repeatRate;
                else
                    _pending.Remove(invocation);
                if (!MessageDispatch.Send(invocation.owner, invocation.method))
                    Debug.LogError("Trying to Invoke method: " + invocation.owner.GetType().Name + "." + invocation.method + " couldn't be called.");
            }
        }

        internal static void Clear()
        {
            _pending.Clear();
        }
    }
}
