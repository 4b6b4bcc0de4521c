// Stand-in for the Unity engine: Object, the base of every engine object (name, Unity's null rules,
// Instantiate, Destroy, Find), and ScriptableObject.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        private static int _nextId;

        internal int instanceId = ++_nextId;
        internal string objectName = "";
        /// <summary>Set once the object is really destroyed: from then on it compares equal to null.</summary>
        internal bool destroyed;
        /// <summary>Set by Destroy: the object goes at the end of the frame (or after its delay).</summary>
        internal bool destroyPending;
        internal bool dontDestroyOnLoad;

        public string name
        {
            get
            {
                var component = this as Component;
                return component != null && component.owner != null ? component.owner.objectName : objectName;
            }
            set
            {
                var component = this as Component;
                if (component != null && component.owner != null)
                    component.owner.objectName = value;
                else
                    objectName = value;
            }
        }

        /// <summary>A copy of a plain engine object (Material, Sprite...) for Instantiate.</summary>
        internal Object CloneShallow()
        {
            var copy = (Object)MemberwiseClone();
            copy.instanceId = ++_nextId;
            copy.destroyPending = false;
            return copy;
        }

        // ---- Unity's null: a destroyed object equals null and converts to false ----

        private static bool IsNull(Object o)
        {
            return ReferenceEquals(o, null) || o.destroyed;
        }

        public static implicit operator bool(Object o)
        {
            return !IsNull(o);
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = IsNull(a), bNull = IsNull(b);
            if (aNull || bNull)
                return aNull && bNull;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public override bool Equals(object other)
        {
            var o = other as Object;
            if (o == null && other != null)
                return false;
            return this == o;
        }

        public override int GetHashCode()
        {
            return instanceId;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        // ---- Destroy ----

        /// <summary>Destroys the object at the end of the current frame.</summary>
        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        /// <summary>Destroys the object t seconds after the end of the current frame.</summary>
        public static void Destroy(Object obj, float t)
        {
            if (IsNull(obj) || obj.destroyPending)
                return;
            if (obj is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            obj.destroyPending = true;
            EngineLoop.QueueDestroy(obj, Time.time + Math.Max(0f, t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNull(obj))
                return;
            EngineLoop.DestroyNow(obj);
        }

        /// <summary>There are no scene loads here, so this only marks the object.</summary>
        public static void DontDestroyOnLoad(Object target)
        {
            if (!IsNull(target))
                target.dontDestroyOnLoad = true;
        }

        // ---- Find ----

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            return FindObjectsOfType(type).FirstOrDefault();
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        }

        /// <summary>Components (or GameObjects) of the type on active GameObjects of the scene.</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in EngineLoop.SceneObjects())
            {
                if (!go.activeInHierarchy)
                    continue;
                if (type.IsInstanceOfType(go))
                    found.Add(go);
                foreach (var component in go.components)
                    if (type.IsInstanceOfType(component) && !component.destroyed)
                        found.Add(component);
            }
            return found.ToArray();
        }

        // ---- Instantiate ----

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Cloner.Clone(original, null, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, false, null, null);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Cloner.Clone(original, parent, worldPositionStays, null, null);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Cloner.Clone(original, null, true, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Cloner.Clone(original, parent, true, position, rotation);
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, null, false, null, null);
        }
    }

    /// <summary>A data object that lives outside any GameObject.</summary>
    public class ScriptableObject : Object
    {
    }
}
