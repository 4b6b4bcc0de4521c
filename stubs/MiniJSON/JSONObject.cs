// Replacement for MiniJSON's JSONObject: a parsed JSON object with typed getters (System.Text.Json
// underneath). A missing key reads as null, 0 or false; numbers and booleans read as strings in their
// JSON text, and numeric strings read as numbers.
using System.Globalization;
using System.Text.Json;

namespace MiniJSON
{
    public class JSONObject
    {
        readonly JsonElement _element;

        JSONObject(JsonElement element)
        {
            _element = element;
        }

        /// <summary>The object the text holds, or null when it is not a JSON object.</summary>
        public static JSONObject Parse(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;
            try
            {
                using (var document = JsonDocument.Parse(json))
                    return document.RootElement.ValueKind == JsonValueKind.Object ? new JSONObject(document.RootElement.Clone()) : null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public bool ContainsKey(string key)
        {
            JsonElement value;
            return _element.TryGetProperty(key, out value);
        }

        public JSONObject GetObject(string key)
        {
            JsonElement value;
            return _element.TryGetProperty(key, out value) && value.ValueKind == JsonValueKind.Object ? new JSONObject(value) : null;
        }

        public string GetString(string key)
        {
            JsonElement value;
            if (!_element.TryGetProperty(key, out value))
                return null;
            switch (value.ValueKind)
            {
                case JsonValueKind.String:
                    return value.GetString();
                case JsonValueKind.Null:
                    return null;
                default:
                    return value.GetRawText();
            }
        }

        public int GetInt(string key)
        {
            JsonElement value;
            if (!_element.TryGetProperty(key, out value))
                return 0;
            double number;
            if (value.ValueKind == JsonValueKind.Number)
                return (int)value.GetDouble();
            if (value.ValueKind == JsonValueKind.String && double.TryParse(value.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return (int)number;
            return 0;
        }

        public bool GetBoolean(string key)
        {
            JsonElement value;
            if (!_element.TryGetProperty(key, out value))
                return false;
            bool flag;
            if (value.ValueKind == JsonValueKind.True || value.ValueKind == JsonValueKind.False)
                return value.GetBoolean();
            if (value.ValueKind == JsonValueKind.String && bool.TryParse(value.GetString(), out flag))
                return flag;
            if (value.ValueKind == JsonValueKind.Number)
                return value.GetDouble() != 0;
            return false;
        }

        /// <summary>The object as JSON text.</summary>
        public override string ToString()
        {
            return _element.GetRawText();
        }
    }
}
