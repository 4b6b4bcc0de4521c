// Stand-in for the Unity engine: the frame loop that the host (the start program, or a test) steps,
// Time, which the loop drives, and the lifecycle messages that Unity sends to MonoBehaviours.
//
// Public API (static class UnityEngine.EngineLoop):
//   EngineLoop.Step(float deltaTime)               one frame, in Unity's order:
//       1. Time advances (time, deltaTime, unscaled*, frameCount); finished web requests complete
//          (while a request is in flight the loop waits up to deltaTime of real time for it, so the
//          game clock never outruns the network);
//       2. Start for behaviours that are enabled and have not started;
//       3. FixedUpdate for each fixedDeltaTime step that fits into the frame;
//       4. Update; 5. due Invoke calls; 6. coroutines waiting for null, WaitForSeconds, another
//          coroutine or an operation; 7. LateUpdate; 8. coroutines waiting for WaitForEndOfFrame;
//       9. objects passed to Destroy are destroyed (OnDisable, OnDestroy).
//   EngineLoop.Run(float seconds, float deltaTime)  steps frames of deltaTime until seconds have passed.
//   EngineLoop.Reset()                             destroys every object and clears the engine's statics
//                                                  (time, coroutines, invokes, loaded resources, scene,
//                                                  PlayerPrefs cache), so that a test starts clean: a new
//                                                  play session (without reloading the code).
//   EngineLoop.SendApplicationPause(bool paused)   sends OnApplicationPause to every live behaviour.
//   EngineLoop.SceneObject(string name, Transform parent = null)
//                                                  a new active object that the host builds in place of a scene
//                                                  file's, under parent: a blank scene stand-in (see
//                                                  ScenePlaceholders.cs for what that means to lookups).
// A play session starts with the host's first SceneObject or Step: the game's static methods marked
// [RuntimeInitializeOnLoadMethod] run then, once per session, as Unity runs them when the game starts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<GameObject> _objects = new List<GameObject>();
        private static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        private static readonly List<KeyValuePair<Object, float>> _destroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly List<AsyncOperation> _operations = new List<AsyncOperation>();

        private static bool _sessionStarted;

        public static void Step(float deltaTime)
        {
            StartSession();
            Time.Advance(deltaTime);
            CompleteOperations(deltaTime);
            RunStarts();
            RunFixedUpdates();
            Send("Update");
            Invocations.RunDue();
            Coroutines.ResumeFrame();
            Send("LateUpdate");
            Coroutines.ResumeEndOfFrame();
            RunDestroyQueue();
        }

        public static void Run(float seconds, float deltaTime)
        {
            if (deltaTime <= 0f)
                throw new ArgumentOutOfRangeException(nameof(deltaTime));
            int frames = (int)Math.Ceiling(seconds / deltaTime - 1e-4);
            for (int i = 0; i < frames; i++)
                Step(deltaTime);
        }

        public static void Reset()
        {
            foreach (var go in _objects.Where(o => o.transform.parent == null).ToArray())
                DestroyNow(go);
            _objects.Clear();
            _behaviours.Clear();
            _destroyQueue.Clear();
            _operations.Clear();
            Coroutines.Clear();
            Invocations.Clear();
            Time.Reset();
            Resources.Clear();
            PlayerPrefs.Unload();
            SceneManagement.SceneManager.Reset();
            Application.Reset();
            _sessionStarted = false;
        }

        private static void StartSession()
        {
            if (_sessionStarted)
                return;
            _sessionStarted = true;
            var engine = typeof(EngineLoop).Assembly.GetName().Name;
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetReferencedAssemblies().Any(r => r.Name == engine)))
                foreach (var type in assembly.GetTypes())
                    foreach (var method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (method.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute), false))
                            method.Invoke(null, null);
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (var behaviour in _behaviours.ToArray())
                if (behaviour.awoken && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
                    MessageDispatch.Send(behaviour, "OnApplicationPause", paused);
        }

        public static GameObject SceneObject(string name, Transform parent = null)
        {
            StartSession();
            var go = new GameObject(name);
            go.sceneStandIn = true;
            if (parent != null)
                go.transform.SetParent(parent, false);
            return go;
        }

        // ---- the scene ----

        internal static void Register(GameObject go)
        {
            _objects.Add(go);
        }

        internal static void Register(MonoBehaviour behaviour)
        {
            _behaviours.Add(behaviour);
        }

        internal static GameObject[] SceneObjects()
        {
            return _objects.Where(o => !o.destroyed).ToArray();
        }

        internal static MonoBehaviour[] Behaviours()
        {
            return _behaviours.ToArray();
        }

        // ---- phases ----

        private static void RunStarts()
        {
            // Behaviours that appear during a Start get theirs in the same frame.
            for (int pass = 0; pass < 16; pass++)
            {
                var pending = _behaviours.Where(b => !b.started && b.awoken && b.isActiveAndEnabled).ToArray();
                if (pending.Length == 0)
                    return;
                foreach (var behaviour in pending)
                {
                    if (behaviour.started || !behaviour.isActiveAndEnabled)
                        continue;
                    behaviour.started = true;
                    MessageDispatch.Send(behaviour, "Start");
                }
            }
        }

        private static void RunFixedUpdates()
        {
            float frameDelta = Time.deltaTime;
            while (Time.fixedTime + Time.fixedDeltaTime <= Time.time + 1e-5f)
            {
                Time.fixedTime += Time.fixedDeltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Send("FixedUpdate");
            }
            Time.deltaTime = frameDelta;
        }

        private static void Send(string message)
        {
            foreach (var behaviour in _behaviours.ToArray())
                if (behaviour.started && behaviour.isActiveAndEnabled)
                    MessageDispatch.Send(behaviour, message);
        }

        // ---- web requests and other background operations ----

        internal static void Track(AsyncOperation operation)
        {
            _operations.Add(operation);
        }

        private static void CompleteOperations(float deltaTime)
        {
            if (_operations.Count == 0)
                return;
            if (!_operations.Any(o => o.work.IsCompleted))
                Task.WaitAny(_operations.Select(o => o.work).ToArray(), TimeSpan.FromSeconds(Math.Max(0f, deltaTime)));
            foreach (var operation in _operations.Where(o => o.work.IsCompleted).ToArray())
            {
                _operations.Remove(operation);
                operation.Complete();
            }
        }

        // ---- destroy ----

        internal static void QueueDestroy(Object obj, float when)
        {
            _destroyQueue.Add(new KeyValuePair<Object, float>(obj, when));
        }

        private static void RunDestroyQueue()
        {
            foreach (var entry in _destroyQueue.ToArray())
            {
                if (entry.Value > Time.time)
                    continue;
                _destroyQueue.Remove(entry);
                DestroyNow(entry.Key);
            }
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.destroyed)
                return;
            var go = obj as GameObject;
            var component = obj as Component;
            if (go != null)
                DestroyGameObject(go);
            else if (component is Transform)
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
            else if (component != null)
                DestroyComponent(component);
            else
                obj.destroyed = true;
        }

        private static void DestroyGameObject(GameObject go)
        {
            var all = new List<GameObject>();
            Collect(go, all);
            foreach (var g in all)
                foreach (var behaviour in g.components.OfType<MonoBehaviour>().ToArray())
                    Lifecycle.Disable(behaviour);
            foreach (var g in all)
                foreach (var behaviour in g.components.OfType<MonoBehaviour>().ToArray())
                    Lifecycle.Destroy(behaviour);
            var parent = go.transform.parent;
            if (parent != null)
                parent.children.Remove(go.transform);
            foreach (var g in all)
            {
                foreach (var c in g.components)
                {
                    c.destroyed = true;
                    if (c is MonoBehaviour)
                        _behaviours.Remove((MonoBehaviour)c);
                }
                g.destroyed = true;
                _objects.Remove(g);
            }
        }

        private static void Collect(GameObject go, List<GameObject> all)
        {
            all.Add(go);
            foreach (var child in go.transform.children.ToArray())
                Collect(child.gameObject, all);
        }

        private static void DestroyComponent(Component component)
        {
            var behaviour = component as MonoBehaviour;
            if (behaviour != null)
            {
                Lifecycle.Disable(behaviour);
                Lifecycle.Destroy(behaviour);
                _behaviours.Remove(behaviour);
            }
            component.owner.components.Remove(component);
            component.destroyed = true;
        }
    }

    /// <summary>The game clock, advanced by EngineLoop.Step. realtimeSinceStartup is the loop's unscaled time.</summary>
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float realtimeSinceStartup { get { return unscaledTime; } }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }

        internal static void Advance(float delta)
        {
            frameCount++;
            unscaledDeltaTime = delta;
            unscaledTime += delta;
            deltaTime = delta * timeScale;
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledTime = unscaledDeltaTime = fixedTime = 0f;
            fixedDeltaTime = 0.02f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    /// <summary>Brings a behaviour's Awake / OnEnable / OnDisable state in line with its object's activity.</summary>
    internal static class Lifecycle
    {
        /// <summary>Above zero while Instantiate builds a copy: its behaviours wake only once it is whole.</summary>
        internal static int suspended;

        internal static void Refresh(GameObject go)
        {
            if (suspended > 0 || go.destroyed)
                return;
            foreach (var component in go.components.ToArray())
                RefreshOne(go, component);
            foreach (var child in go.transform.children.ToArray())
                Refresh(child.gameObject);
        }

        internal static void Refresh(GameObject go, Component component)
        {
            if (suspended > 0 || go.destroyed)
                return;
            RefreshOne(go, component);
        }

        private static void RefreshOne(GameObject go, Component component)
        {
            var behaviour = component as MonoBehaviour;
            if (behaviour == null || behaviour.destroyed)
                return;
            if (go.activeInHierarchy)
            {
                if (!behaviour.awoken)
                {
                    behaviour.awoken = true;
                    MessageDispatch.Send(behaviour, "Awake");
                }
                if (behaviour.enabled && !behaviour.onEnableCalled && !behaviour.destroyed && go.activeInHierarchy)
                {
                    behaviour.onEnableCalled = true;
                    MessageDispatch.Send(behaviour, "OnEnable");
                }
                else if (!behaviour.enabled)
                {
                    Disable(behaviour);
                }
            }
            else
            {
                Disable(behaviour);
                // Deactivating the object stops its coroutines (disabling the behaviour does not).
                Coroutines.StopAll(behaviour);
            }
        }

        internal static void Disable(MonoBehaviour behaviour)
        {
            if (!behaviour.onEnableCalled)
                return;
            behaviour.onEnableCalled = false;
            MessageDispatch.Send(behaviour, "OnDisable");
        }

        internal static void Destroy(MonoBehaviour behaviour)
        {
            Coroutines.StopAll(behaviour);
            Invocations.Cancel(behaviour, null);
            if (behaviour.awoken && !behaviour.destroyed)
                MessageDispatch.Send(behaviour, "OnDestroy");
        }
    }

    /// <summary>Calls a message method by name, as Unity does: private ones and those of base classes too.</summary>
    internal static class MessageDispatch
    {
        private static readonly Dictionary<string, MethodInfo> _cache = new Dictionary<string, MethodInfo>();

        private static MethodInfo Find(Type type, string name, int parameters)
        {
            string key = type.AssemblyQualifiedName + ":" + name + ":" + parameters;
            MethodInfo method;
            if (_cache.TryGetValue(key, out method))
                return method;
            for (var t = type; method == null && t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters && !m.IsGenericMethodDefinition);
            }
            _cache[key] = method;
            return method;
        }

        /// <summary>Calls the method if the behaviour has one; true if it had. Exceptions are logged, as in Unity.</summary>
        internal static bool Send(MonoBehaviour target, string name, object value = null)
        {
            var type = target.GetType();
            object[] args = null;
            var method = value != null ? Find(type, name, 1) : null;
            if (method != null)
                args = new[] { value };
            else
                method = Find(type, name, 0);
            if (method == null && value == null)
            {
                method = Find(type, name, 1);
                if (method != null)
                    args = new object[] { null };
            }
            if (method == null)
                return false;
            try
            {
                var result = method.Invoke(target, args);
                var routine = result as System.Collections.IEnumerator;
                if (routine != null)
                    target.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e);
            }
            return true;
        }
    }
}
