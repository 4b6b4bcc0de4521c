// Stand-in for the Unity engine: GameObject (components, activation with OnEnable/OnDisable, Find,
// tags and layers, SendMessage).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public enum PrimitiveType
    {
        Sphere = 0,
        Capsule = 1,
        Cylinder = 2,
        Cube = 3,
        Plane = 4,
        Quad = 5
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();
        private readonly Transform _transform;
        private bool _activeSelf = true;
        /// <summary>A loaded resource (prefab): not part of the scene, so never active and never found.</summary>
        internal bool isAsset;
        /// <summary>0 for objects the code makes; n for the scene placeholders made n levels down.</summary>
        internal int placeholderDepth;
        /// <summary>Built by the host in place of a scene file's object (EngineLoop.SceneObject): a blank stand-in.</summary>
        internal bool sceneStandIn;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var type in components)
                AddComponent(type);
        }

        internal GameObject(string name, bool asset)
        {
            objectName = name;
            isAsset = asset;
            _transform = new Transform();
            _transform.owner = this;
            components.Add(_transform);
            if (!asset)
                EngineLoop.Register(this);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return _transform; } }
        /// <summary>
        /// Any string is accepted here, whereas Unity throws a UnityException when the tag is not
        /// defined in the tag manager.
        /// </summary>
        public string tag { get; set; } = "Untagged";

        private int _layer;

        public int layer
        {
            get { return _layer; }
            set
            {
                if (value < 0 || value > 31)
                    throw new ArgumentException("A game object can only be in one layer. The layer needs to be in the range [0...31]");
                _layer = value;
            }
        }

        /// <summary>
        /// This is a plain string comparison, so a tag that is not defined simply gives false,
        /// where Unity reports it as an error.
        /// </summary>
        public bool CompareTag(string tag)
        {
            return this.tag == tag;
        }

        // ---- activation ----

        public bool activeSelf { get { return _activeSelf; } }

        public bool activeInHierarchy
        {
            get
            {
                if (isAsset || destroyed || !_activeSelf)
                    return false;
                var parent = _transform.parent;
                return parent == null || parent.gameObject.activeInHierarchy;
            }
        }

        internal void SetActiveRaw(bool value)
        {
            _activeSelf = value;
        }

        public void SetActive(bool value)
        {
            if (destroyed || _activeSelf == value)
                return;
            _activeSelf = value;
            Lifecycle.Refresh(this);
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
                return null;
            if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
            {
                Debug.LogError("AddComponent asking for invalid type " + componentType);
                return null;
            }
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.owner = this;
            components.Add(component);
            ScenePlaceholders.Fill(component);
            if (component is MonoBehaviour)
                EngineLoop.Register((MonoBehaviour)component);
            Lifecycle.Refresh(this, component);
            return component;
        }

        public T GetComponent<T>()
        {
            foreach (var component in components)
                if (component is T && !component.destroyed)
                    return (T)(object)component;
            // When no component of the type is found, this stub may return one made by
            // ScenePlaceholders.MissingComponent, while Unity gives null.
            var made = ScenePlaceholders.MissingComponent(this, typeof(T));
            return made != null ? (T)(object)made : default(T);
        }

        public Component GetComponent(Type type)
        {
            foreach (var component in components)
                if (type.IsInstanceOfType(component) && !component.destroyed)
                    return component;
            return ScenePlaceholders.MissingComponent(this, type);
        }

        public T[] GetComponents<T>()
        {
            return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray();
        }

        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        /// <summary>Depth first, this object first; inactive objects only when asked.</summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            CollectInChildren(this, includeInactive, found);
            return found.ToArray();
        }

        private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found)
        {
            if (!includeInactive && !go.activeInHierarchy && !go.isAsset)
                return;
            foreach (var component in go.components)
                if (component is T && !component.destroyed)
                    found.Add((T)(object)component);
            foreach (Transform child in go.transform)
                CollectInChildren(child.gameObject, includeInactive, found);
        }

        public T GetComponentInParent<T>()
        {
            for (var t = _transform; t != null; t = t.parent)
            {
                if (!t.gameObject.activeInHierarchy && !isAsset)
                    continue;
                var component = t.gameObject.GetComponents<T>().FirstOrDefault();
                if (component != null)
                    return component;
            }
            return default(T);
        }

        // ---- messages ----

        /// <summary>Calls the method of that name on every MonoBehaviour of this object.</summary>
        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            bool received = false;
            foreach (var component in components.ToArray())
            {
                var behaviour = component as MonoBehaviour;
                if (behaviour != null && !behaviour.destroyed)
                    received |= MessageDispatch.Send(behaviour, methodName, value);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        public void SendMessage(string methodName, SendMessageOptions options)
        {
            SendMessage(methodName, null, options);
        }

        // ---- find ----

        /// <summary>
        /// An active object by name, or by path: "/A/B" starts at a root named A, "A/B" at any object named A.
        /// </summary>
        public static GameObject Find(string name)
        {
            if (name == null)
                return null;
            if (name.IndexOf('/') < 0)
                return EngineLoop.SceneObjects().FirstOrDefault(go => go.objectName == name && go.activeInHierarchy);
            bool fromRoot = name.StartsWith("/");
            var path = fromRoot ? name.Substring(1) : name;
            int slash = path.IndexOf('/');
            var first = slash < 0 ? path : path.Substring(0, slash);
            var rest = slash < 0 ? null : path.Substring(slash + 1);
            foreach (var go in EngineLoop.SceneObjects())
            {
                if (go.objectName != first || (fromRoot && go.transform.parent != null))
                    continue;
                var found = string.IsNullOrEmpty(rest) ? go.transform : go.transform.Find(rest, false);
                if (found != null && found.gameObject.activeInHierarchy)
                    return found.gameObject;
            }
            return null;
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // A tag that is not defined gives an empty array in this stub, unlike Unity, which
            // throws a UnityException.
            return EngineLoop.SceneObjects().Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }

        /// <summary>An object with a renderer and a collider of the shape; no mesh is made.</summary>
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            go.AddComponent<MeshRenderer>();
            // Unlike Unity, no MeshFilter or mesh is added, and every shape but Sphere gets a
            // BoxCollider, where Unity gives Capsule and Cylinder a CapsuleCollider and Plane and
            // Quad a MeshCollider.
            if (type == PrimitiveType.Sphere)
                go.AddComponent<SphereCollider>();
            else
                go.AddComponent<BoxCollider>();
            return go;
        }
    }
}
