// Stand-in for the Unity engine: Object.Instantiate. A GameObject is copied with its whole hierarchy and
// components; each component copy is made new (so its unserialized fields start as its constructor
// sets them) and then takes the source's serialized fields (engine components: all their fields);
// references into the copied hierarchy are pointed at the copies, lists and arrays are copied, and
// [Serializable] objects are copied by value, as Unity's serializer does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    internal static class Cloner
    {
        private const int MaxNesting = 8;

        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            var sourceGo = original as GameObject ?? (original as Component)?.gameObject;
            if (sourceGo == null)
            {
                var copy = original.CloneShallow();
                copy.name = original.name + "(Clone)";
                return copy;
            }

            var map = new Dictionary<Object, Object>();
            GameObject rootCopy;
            Lifecycle.suspended++;
            try
            {
                rootCopy = CopyHierarchy(sourceGo, map);
                foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                {
                    var source = pair.Key as Component;
                    if (source != null && !(source is Transform))
                        CopyFields(source, (Component)pair.Value, map);
                }
                rootCopy.name = sourceGo.name + "(Clone)";
                var t = rootCopy.transform;
                if (position.HasValue)
                {
                    t.SetParent(parent, false);
                    t.position = position.Value;
                    t.rotation = rotation.Value;
                }
                else if (parent != null)
                {
                    if (worldPositionStays)
                    {
                        t.localPosition = sourceGo.transform.position;
                        t.localRotation = sourceGo.transform.rotation;
                    }
                    t.SetParent(parent, worldPositionStays);
                }
                else
                {
                    t.localPosition = sourceGo.transform.position;
                    t.localRotation = sourceGo.transform.rotation;
                }
            }
            finally
            {
                Lifecycle.suspended--;
            }
            Lifecycle.Refresh(rootCopy);
            return map[original];
        }

        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            var go = new GameObject(source.name);
            go.tag = source.tag;
            go.layer = source.layer;
            go.placeholderDepth = source.placeholderDepth;
            go.sceneStandIn = source.sceneStandIn;
            go.SetActiveRaw(source.activeSelf);
            var t = go.transform;
            t.localPosition = source.transform.localPosition;
            t.localRotation = source.transform.localRotation;
            t.localScale = source.transform.localScale;
            map[source] = go;
            map[source.transform] = t;
            foreach (var component in source.components)
            {
                if (component is Transform || component.destroyed)
                    continue;
                var copy = (Component)Activator.CreateInstance(component.GetType(), true);
                copy.owner = go;
                go.components.Add(copy);
                map[component] = copy;
                if (copy is MonoBehaviour)
                    EngineLoop.Register((MonoBehaviour)copy);
            }
            foreach (var child in source.transform.children)
                t.AttachRaw(CopyHierarchy(child.gameObject, map).transform);
            return go;
        }

        private static void CopyFields(Component source, Component copy, Dictionary<Object, Object> map)
        {
            if (source is Behaviour)
                ((Behaviour)copy).SetEnabledRaw(((Behaviour)source).enabled);
            IEnumerable<FieldInfo> fields = ScenePlaceholders.IsEngineType(source.GetType())
                ? AllFields(source.GetType())
                : ScenePlaceholders.SerializedFields(source.GetType());
            foreach (var field in fields)
                field.SetValue(copy, CopyValue(field.GetValue(source), map, 0));
        }

        private static IEnumerable<FieldInfo> AllFields(Type type)
        {
            for (var t = type; t != typeof(Behaviour) && t != typeof(Component) && t != typeof(MonoBehaviour); t = t.BaseType)
                foreach (var field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    yield return field;
        }

        private static object CopyValue(object value, Dictionary<Object, Object> map, int nesting)
        {
            if (value == null || value is string || value.GetType().IsValueType)
                return value;
            var obj = value as Object;
            if (obj != null)
            {
                Object mapped;
                return map.TryGetValue(obj, out mapped) ? mapped : value;
            }
            var type = value.GetType();
            if (type.IsArray)
            {
                var source = (Array)value;
                var array = Array.CreateInstance(type.GetElementType(), source.Length);
                for (int i = 0; i < source.Length; i++)
                    array.SetValue(CopyValue(source.GetValue(i), map, nesting), i);
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(type);
                foreach (var item in (IList)value)
                    list.Add(CopyValue(item, map, nesting));
                return list;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                var dictionary = (IDictionary)Activator.CreateInstance(type);
                foreach (DictionaryEntry entry in (IDictionary)value)
                    dictionary.Add(entry.Key, CopyValue(entry.Value, map, nesting));
                return dictionary;
            }
            // Past MaxNesting levels the same object is passed on, so the copy shares it with the
            // source, while Unity's serializer never shares a plain [Serializable] object between
            // the original and its instance.
            if (ScenePlaceholders.IsSerializableClass(type) && nesting < MaxNesting)
            {
                var copy = Activator.CreateInstance(type, true);
                foreach (var field in ScenePlaceholders.SerializedFields(type))
                    field.SetValue(copy, CopyValue(field.GetValue(value), map, nesting + 1));
                return copy;
            }
            return value;
        }
    }
}
