// Stand-in for the Unity engine: JsonUtility and ISerializationCallbackReceiver. Like Unity's serializer it
// maps the public and [SerializeField] fields (not [NonSerialized]) of [Serializable] classes and structs:
// numbers, bools, strings, enums (as ints), nested serializable objects, List<T> and T[] of those, and the
// engine's value types (Vector2/3 as {x,y,z}, Color as {r,g,b,a}); fields of other types are left out.
// Engine objects (a Sprite, a GameObject) are written as {"instanceID": n} and are not read back.
// System.Text.Json reads and writes the text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Encodings.Web;
using System.Text.Json;
using UnityEngine.Serialization;

namespace UnityEngine
{
    /// <summary>Lets a serialized class prepare its fields before they are written and rebuild after they are read.</summary>
    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }

    public static class JsonUtility
    {
        private const int MaxDepth = 10;

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
                return "";
            var stream = new MemoryStream();
            var options = new JsonWriterOptions
            {
                Indented = prettyPrint,
                IndentSize = 4,
                Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping
            };
            using (var writer = new Utf8JsonWriter(stream, options))
                WriteObject(writer, obj, obj.GetType(), 0);
            return System.Text.Encoding.UTF8.GetString(stream.ToArray());
        }

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        /// <summary>
        /// This stub does not refuse a type derived from Object: it creates one with Activator and
        /// fills in its fields. Unity's FromJson throws an ArgumentException for such a type.
        /// </summary>
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrWhiteSpace(json))
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            using (var document = Parse(json))
                return ReadObject(document.RootElement, type, null, 0);
        }

        private static JsonDocument Parse(string json)
        {
            try
            {
                return JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
        }

        // ---- which types the serializer takes ----

        private static bool IsSupported(Type type, bool inCollection = false)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
                return type != typeof(IntPtr) && type != typeof(UIntPtr);
            if (!inCollection && type.IsArray && type.GetArrayRank() == 1)
                return IsSupported(type.GetElementType(), true);
            if (!inCollection && IsList(type))
                return IsSupported(type.GetGenericArguments()[0], true);
            return IsSerializableStruct(type) || ScenePlaceholders.IsSerializableClass(type);
        }

        private static bool IsList(Type type)
        {
            return type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static bool IsSerializableStruct(Type type)
        {
            return type.IsValueType && !type.IsPrimitive && !type.IsEnum && ScenePlaceholders.IsMarkedSerializable(type)
                   && type.Assembly != typeof(object).Assembly && !type.ContainsGenericParameters;
        }

        private static IEnumerable<FieldInfo> Fields(Type type)
        {
            foreach (var field in ScenePlaceholders.SerializedFields(type))
                if (IsSupported(field.FieldType))
                    yield return field;
        }

        // ---- writing ----

        private static void WriteObject(Utf8JsonWriter writer, object obj, Type type, int depth)
        {
            (obj as ISerializationCallbackReceiver)?.OnBeforeSerialize();
            writer.WriteStartObject();
            foreach (var field in Fields(type))
            {
                if (depth >= MaxDepth && !field.FieldType.IsPrimitive && field.FieldType != typeof(string) && !field.FieldType.IsEnum)
                    continue;
                writer.WritePropertyName(field.Name);
                WriteValue(writer, field.GetValue(obj), field.FieldType, depth);
            }
            writer.WriteEndObject();
        }

        private static void WriteValue(Utf8JsonWriter writer, object value, Type type, int depth)
        {
            if (type == typeof(string))
                writer.WriteStringValue((string)value ?? "");
            else if (type == typeof(bool))
                writer.WriteBooleanValue((bool)value);
            else if (type.IsEnum)
                writer.WriteNumberValue(Convert.ToInt64(value));
            else if (type == typeof(float) || type == typeof(double))
            {
                double d = Convert.ToDouble(value);
                if (double.IsNaN(d) || double.IsInfinity(d))
                    writer.WriteStringValue(d.ToString(System.Globalization.CultureInfo.InvariantCulture));
                else if (type == typeof(float))
                    writer.WriteNumberValue((float)value);
                else
                    writer.WriteNumberValue(d);
            }
            else if (type == typeof(ulong))
                writer.WriteNumberValue((ulong)value);
            else if (type == typeof(char))
                writer.WriteNumberValue((char)value);
            else if (type.IsPrimitive)
                writer.WriteNumberValue(Convert.ToInt64(value));
            else if (typeof(Object).IsAssignableFrom(type))
            {
                writer.WriteStartObject();
                writer.WriteNumber("instanceID", value is Object && (Object)value ? ((Object)value).instanceId : 0);
                writer.WriteEndObject();
            }
            else if (type.IsArray || IsList(type))
            {
                var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                writer.WriteStartArray();
                if (value != null)
                    foreach (var item in (IEnumerable)value)
                        WriteValue(writer, item, elementType, depth + 1);
                writer.WriteEndArray();
            }
            else
            {
                // A null serializable object is written as the default one, as Unity's serializer never keeps null there.
                WriteObject(writer, value ?? Activator.CreateInstance(type, true), type, depth + 1);
            }
        }

        // ---- reading ----

        private static object ReadObject(JsonElement element, Type type, object existing, int depth)
        {
            if (element.ValueKind != JsonValueKind.Object)
                return existing ?? Activator.CreateInstance(type, true);
            var obj = existing ?? Activator.CreateInstance(type, true);
            foreach (var field in Fields(type))
            {
                JsonElement value;
                if (!TryGetProperty(element, field, out value))
                    continue;
                if (depth >= MaxDepth && !field.FieldType.IsPrimitive && field.FieldType != typeof(string) && !field.FieldType.IsEnum)
                    continue;
                field.SetValue(obj, ReadValue(value, field.FieldType, field.GetValue(obj), depth));
            }
            (obj as ISerializationCallbackReceiver)?.OnAfterDeserialize();
            return obj;
        }

        private static bool TryGetProperty(JsonElement element, FieldInfo field, out JsonElement value)
        {
            if (element.TryGetProperty(field.Name, out value))
                return true;
            foreach (FormerlySerializedAsAttribute old in field.GetCustomAttributes(typeof(FormerlySerializedAsAttribute), false))
                if (element.TryGetProperty(old.oldName, out value))
                    return true;
            return false;
        }

        private static object ReadValue(JsonElement value, Type type, object current, int depth)
        {
            try
            {
                if (type == typeof(string))
                    return value.ValueKind == JsonValueKind.String ? value.GetString() : value.ValueKind == JsonValueKind.Null ? "" : value.GetRawText();
                if (type == typeof(bool))
                    return value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False ? value.GetBoolean() : current;
                if (type.IsEnum)
                {
                    if (value.ValueKind == JsonValueKind.Number)
                        return Enum.ToObject(type, value.GetInt64());
                    return value.ValueKind == JsonValueKind.String ? Enum.Parse(type, value.GetString(), true) : current;
                }
                if (type.IsPrimitive)
                    return ReadNumber(value, type, current);
                if (typeof(Object).IsAssignableFrom(type))
                    return current;
                if (type.IsArray || IsList(type))
                {
                    if (value.ValueKind != JsonValueKind.Array)
                        return current;
                    var elementType = type.IsArray ? type.GetElementType() : type.GetGenericArguments()[0];
                    var items = new List<object>();
                    foreach (var item in value.EnumerateArray())
                        items.Add(ReadValue(item, elementType, elementType.IsValueType ? Activator.CreateInstance(elementType) : null, depth + 1));
                    if (type.IsArray)
                    {
                        var array = Array.CreateInstance(elementType, items.Count);
                        for (int i = 0; i < items.Count; i++)
                            array.SetValue(items[i], i);
                        return array;
                    }
                    var list = (IList)Activator.CreateInstance(type);
                    foreach (var item in items)
                        list.Add(item);
                    return list;
                }
                return ReadObject(value, type, null, depth + 1);
            }
            catch (Exception e) when (e is FormatException || e is InvalidOperationException || e is OverflowException || e is ArgumentException)
            {
                return current;
            }
        }

        private static object ReadNumber(JsonElement value, Type type, object current)
        {
            if (value.ValueKind == JsonValueKind.String && (type == typeof(float) || type == typeof(double)))
            {
                double special = double.Parse(value.GetString(), System.Globalization.CultureInfo.InvariantCulture);
                return type == typeof(float) ? (object)(float)special : special;
            }
            if (value.ValueKind != JsonValueKind.Number)
                return current;
            if (type == typeof(float))
                return value.GetSingle();
            if (type == typeof(double))
                return value.GetDouble();
            if (type == typeof(long))
                return value.GetInt64();
            if (type == typeof(ulong))
                return value.GetUInt64();
            long whole;
            if (value.TryGetInt64(out whole))
                return Convert.ChangeType(whole, type);
            return Convert.ChangeType(Math.Round(value.GetDouble()), type);
        }
    }
}
