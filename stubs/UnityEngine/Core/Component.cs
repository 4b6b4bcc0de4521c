// Stand-in for the Unity engine: Component, Behaviour (enabled) and MonoBehaviour (coroutines, Invoke,
// and the lifecycle state that the frame loop drives: Awake, OnEnable, Start, Update, OnDisable, OnDestroy).
using System.Collections;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;

        public GameObject gameObject { get { return owner; } }
        public Transform transform { get { return owner.transform; } }

        public string tag
        {
            get { return owner.tag; }
            set { owner.tag = value; }
        }

        public bool CompareTag(string tag) { return owner.CompareTag(tag); }

        public T GetComponent<T>() { return owner.GetComponent<T>(); }
        public Component GetComponent(System.Type type) { return owner.GetComponent(type); }
        public T[] GetComponents<T>() { return owner.GetComponents<T>(); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return owner.GetComponentInChildren<T>(includeInactive); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return owner.GetComponentsInChildren<T>(includeInactive); }
        public T GetComponentInParent<T>() { return owner.GetComponentInParent<T>(); }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            owner.SendMessage(methodName, value, options);
        }
    }

    public class Behaviour : Component
    {
        private bool _enabled = true;

        /// <summary>Turning a behaviour on or off on an active object calls its OnEnable or OnDisable.</summary>
        public bool enabled
        {
            get { return _enabled; }
            set
            {
                if (_enabled == value)
                    return;
                _enabled = value;
                if (owner != null && !destroyed)
                    Lifecycle.Refresh(owner, this);
            }
        }

        /// <summary>
        /// Sets the flag alone: unlike the enabled setter, it calls neither OnEnable nor OnDisable,
        /// even when the value changes on an active object.
        /// </summary>
        internal void SetEnabledRaw(bool value)
        {
            _enabled = value;
        }

        public bool isActiveAndEnabled
        {
            get { return _enabled && !destroyed && owner != null && owner.activeInHierarchy; }
        }
    }

    public class MonoBehaviour : Behaviour
    {
        // Lifecycle state, kept by Lifecycle and EngineLoop.
        internal bool awoken;
        internal bool started;
        internal bool onEnableCalled;

        // ---- coroutines ----

        /// <summary>Runs the routine up to its first yield now; the frame loop resumes it.</summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                Debug.LogError("StartCoroutine: the routine is null");
                return null;
            }
            if (destroyed || owner == null || !owner.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
                return null;
            }
            return Coroutines.Start(this, routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            Coroutines.Stop(this, routine);
        }

        public void StopCoroutine(IEnumerator routine)
        {
            Coroutines.Stop(this, routine);
        }

        public void StopAllCoroutines()
        {
            Coroutines.StopAll(this);
        }

        // ---- Invoke: a method of this behaviour called by name after a delay (scaled time) ----

        public void Invoke(string methodName, float time)
        {
            Invocations.Add(this, methodName, time, -1f);
        }

        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Invocations.Add(this, methodName, time, repeatRate);
        }

        public void CancelInvoke()
        {
            Invocations.Cancel(this, null);
        }

        public void CancelInvoke(string methodName)
        {
            Invocations.Cancel(this, methodName);
        }

        public bool IsInvoking()
        {
            return Invocations.IsInvoking(this, null);
        }

        public bool IsInvoking(string methodName)
        {
            return Invocations.IsInvoking(this, methodName);
        }
    }
}
