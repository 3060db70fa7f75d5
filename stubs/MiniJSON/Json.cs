// Replacement for MiniJSON (and the Facebook SDK's copy, Facebook.MiniJSON): JSON text <-> Dictionary<string,object>, List<object>, long, double, string, bool, null, on System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
    public static class Json
    {
        // Malformed text gives null, as MiniJSON does.
        public static object Deserialize(string json)
        {
            try { return JsonText.Parse(json); } catch (Exception) { return null; }
        }

        public static string Serialize(object obj) { return JsonText.Write(obj); }
    }

    // The shared implementation (also used by the Firebase replacement and the Facebook stand-in). Parse throws on bad text.
    internal static class JsonText
    {
        public static object Parse(string json)
        {
            if (json == null) return null;
            using (JsonDocument doc = JsonDocument.Parse(json)) return From(doc.RootElement);
        }

        static object From(JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    var d = new Dictionary<string, object>();
                    foreach (JsonProperty p in e.EnumerateObject()) d[p.Name] = From(p.Value);
                    return d;
                case JsonValueKind.Array:
                    var l = new List<object>();
                    foreach (JsonElement c in e.EnumerateArray()) l.Add(From(c));
                    return l;
                case JsonValueKind.String: return e.GetString();
                case JsonValueKind.Number: long n; return e.TryGetInt64(out n) ? (object)n : e.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }

        public static string Write(object obj)
        {
            var ms = new MemoryStream();
            using (var w = new Utf8JsonWriter(ms, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
                Write(w, obj);
            return Encoding.UTF8.GetString(ms.ToArray());
        }

        static void Write(Utf8JsonWriter w, object o)
        {
            switch (o)
            {
                case null: w.WriteNullValue(); return;
                case string s: w.WriteStringValue(s); return;
                case bool b: w.WriteBooleanValue(b); return;
                case char c: w.WriteStringValue(c.ToString()); return;
                // Utf8JsonWriter throws on NaN or an infinity, so Serialize throws for such a
                // float or double, where MiniJSON writes them unquoted.
                case float f: w.WriteNumberValue(f); return;
                case double d: w.WriteNumberValue(d); return;
                case decimal m: w.WriteNumberValue(m); return;
                case ulong u: w.WriteNumberValue(u); return;
                case sbyte _: case byte _: case short _: case ushort _: case int _: case uint _: case long _:
                    w.WriteNumberValue(Convert.ToInt64(o)); return;
                case IDictionary dict:
                    w.WriteStartObject();
                    foreach (DictionaryEntry e in dict)
                    {
                        w.WritePropertyName(Convert.ToString(e.Key, CultureInfo.InvariantCulture));
                        Write(w, e.Value);
                    }
                    w.WriteEndObject(); return;
                case IEnumerable list:
                    w.WriteStartArray();
                    foreach (object e in list) Write(w, e);
                    w.WriteEndArray(); return;
                default: w.WriteStringValue(Convert.ToString(o, CultureInfo.InvariantCulture)); return;
            }
        }
    }
}

namespace Facebook.MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json) { return global::MiniJSON.Json.Deserialize(json); }
        public static string Serialize(object obj) { return global::MiniJSON.JsonText.Write(obj); }
    }
}
