// Stand-in for the Unity engine: the scene references. In Unity a component's public and [SerializeField]
// fields are filled from the scene file; there are no scene files here, so when a component is added
// (before its Awake) this fills what Unity's serializer would have filled:
//   - a null GameObject field: a blank child GameObject named after the field;
//   - a null field of a (non-abstract) Component type: such a child carrying a component of that type
//     (for Transform, the child's transform); the placeholder's own fields are filled the same way,
//     down to MaxDepth levels of placeholders, so that references that point to each other end;
//   - what the serializer never leaves null: a string is "", a List<T> or T[] is empty, a field of a
//     [Serializable] class of the game gets a new instance (whose fields are filled in turn).
// Arrays and lists are not given placeholder elements, except that the null elements of an array that
// the code sized (e.g. new T[4]) of a GameObject or Component type get blank children named field0, field1...
//
// One rule for what the code looks up in such objects: a blank scene stand-in (an object made here for a
// null reference, or one that the host built in place of a scene file's object with EngineLoop.SceneObject)
// has what the code looks for in it, blank, as the scene would have held it:
//   - Transform.Find of a child it lacks makes a blank stand-in child of that name (each part of a path),
//     and Transform.GetChild(i) past its last child makes blank stand-in children "Child<n>" up to i;
//   - GetComponent of a behaviour type it lacks (a concrete MonoBehaviour that is not the engine's own)
//     adds one, filled as above.
// GameObject.Find, GetComponents, GetComponent(s)InChildren and GetComponentInParent only find what is there;
// objects that the code makes with new GameObject or Instantiate (of a prefab that is not a stand-in) are not
// stand-ins.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class ScenePlaceholders
    {
        /// <summary>Placeholders of placeholders are made down to this many levels below the code's own objects.</summary>
        internal const int MaxDepth = 2;
        private const int MaxNesting = 4;

        internal static void Fill(Component component)
        {
            var owner = component.gameObject;
            if (owner.placeholderDepth >= MaxDepth || IsEngineType(component.GetType()))
                return;
            FillFields(component, owner, 0);
        }

        private static void FillFields(object target, GameObject owner, int nesting)
        {
            foreach (var field in SerializedFields(target.GetType()))
            {
                var array = field.GetValue(target) as Array;
                if (array != null && array.Rank == 1)
                    FillElements(array, field.Name, owner, nesting);
                if (field.FieldType.IsValueType || field.GetValue(target) != null)
                    continue;
                var value = MakeValue(field.FieldType, field.Name, owner, nesting);
                if (value != null)
                    field.SetValue(target, value);
            }
        }

        /// <summary>The null elements of an array that the code sized (the scene would have set each), as fields are filled.</summary>
        private static void FillElements(Array array, string fieldName, GameObject owner, int nesting)
        {
            var type = array.GetType().GetElementType();
            if (type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type))
                return;
            for (var i = 0; i < array.Length; i++)
                if (array.GetValue(i) == null)
                    array.SetValue(MakeValue(type, fieldName + i, owner, nesting), i);
        }

        private static object MakeValue(Type type, string fieldName, GameObject owner, int nesting)
        {
            if (type == typeof(GameObject))
                return MakeChild(owner, fieldName);
            if (typeof(Component).IsAssignableFrom(type))
            {
                if (type.IsAbstract || type.ContainsGenericParameters)
                    return null;
                var child = MakeChild(owner, fieldName);
                return type == typeof(Transform) ? child.transform : child.AddComponent(type);
            }
            if (type == typeof(string))
                return "";
            if (type.IsArray && type.GetArrayRank() == 1)
                return Array.CreateInstance(type.GetElementType(), 0);
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                return Activator.CreateInstance(type);
            if (IsSerializableClass(type) && nesting < MaxNesting)
            {
                var instance = Activator.CreateInstance(type, true);
                FillFields(instance, owner, nesting + 1);
                return instance;
            }
            return null;
        }

        /// <summary>Made for a null reference or a lookup, or built by the host in place of a scene file's object.</summary>
        internal static bool IsStandIn(GameObject go)
        {
            return go.placeholderDepth > 0 || go.sceneStandIn;
        }

        /// <summary>The blank child that a stand-in has under any name asked for; null for other objects.</summary>
        internal static Transform MissingChild(GameObject owner, string name)
        {
            return IsStandIn(owner) && !owner.destroyed ? MakeChild(owner, name).transform : null;
        }

        /// <summary>The child at the index that a stand-in has, making blank ones up to it; null for other objects.</summary>
        internal static Transform MissingChild(GameObject owner, int index)
        {
            if (!IsStandIn(owner) || owner.destroyed)
                return null;
            while (owner.transform.childCount <= index)
                MakeChild(owner, "Child" + owner.transform.childCount);
            return owner.transform.GetChild(index);
        }

        /// <summary>The behaviour that a stand-in has of any (concrete, not engine) MonoBehaviour type asked for; null otherwise.</summary>
        internal static Component MissingComponent(GameObject owner, Type type)
        {
            if (!IsStandIn(owner) || owner.destroyed || !typeof(MonoBehaviour).IsAssignableFrom(type) || type == typeof(MonoBehaviour)
                || type.IsAbstract || type.ContainsGenericParameters || IsEngineType(type))
                return null;
            return owner.AddComponent(type);
        }

        private static GameObject MakeChild(GameObject owner, string fieldName)
        {
            var child = new GameObject(fieldName, owner.isAsset);
            child.placeholderDepth = owner.placeholderDepth + 1;
            child.transform.SetParent(owner.transform, false);
            return child;
        }

        // ---- what Unity's serializer sees (also used by Instantiate and JsonUtility) ----

        /// <summary>Instance fields that Unity serializes: public ones and [SerializeField] ones, not [NonSerialized], not readonly.</summary>
        internal static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            var chain = new List<Type>();
            for (var t = type; t != null && t != typeof(object) && t != typeof(MonoBehaviour) && t != typeof(Behaviour)
                 && t != typeof(Component) && t != typeof(Object); t = t.BaseType)
                chain.Insert(0, t);
            foreach (var t in chain)
            {
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
#pragma warning disable SYSLIB0050 // [NonSerialized] is what Unity's serializer reads too
                    if (field.IsInitOnly || (field.Attributes & FieldAttributes.NotSerialized) != 0)
                        continue;
#pragma warning restore SYSLIB0050
                    if (field.IsPublic || field.IsDefined(typeof(SerializeField), true))
                        yield return field;
                }
            }
        }

        /// <summary>A [Serializable] class of the game (not of the runtime library) that can be made with new().</summary>
        internal static bool IsSerializableClass(Type type)
        {
            return type.IsClass && !type.IsAbstract && IsMarkedSerializable(type) && !type.ContainsGenericParameters
                   && type.Assembly != typeof(object).Assembly && !typeof(Delegate).IsAssignableFrom(type)
                   && !typeof(Object).IsAssignableFrom(type)
                   && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null;
        }

        /// <summary>Carries [Serializable].</summary>
        internal static bool IsMarkedSerializable(Type type)
        {
#pragma warning disable SYSLIB0050 // [Serializable] is what Unity's serializer reads too
            return (type.Attributes & TypeAttributes.Serializable) != 0;
#pragma warning restore SYSLIB0050
        }

        internal static bool IsEngineType(Type type)
        {
            return type.Namespace != null && type.Namespace.StartsWith("UnityEngine", StringComparison.Ordinal);
        }
    }
}
