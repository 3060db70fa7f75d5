// Stand-in for the Unity engine's JsonUtility: public and [SerializeField] fields, lists, arrays, nested
// [Serializable] types; reading hands on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static string ToJson(object obj) { return ToJson(obj, false); }
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var sb = new StringBuilder();
            WriteObject(sb, obj);
            if (!prettyPrint) return sb.ToString();
            using (var doc = JsonDocument.Parse(sb.ToString()))
                return JsonSerializer.Serialize(doc.RootElement, new JsonSerializerOptions { WriteIndented = true });
        }
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            // Any type with a parameterless constructor is created here, unlike Unity, which
            // throws for MonoBehaviour and ScriptableObject types.
            var obj = Activator.CreateInstance(type, true);
            if (string.IsNullOrEmpty(json)) return obj;
            // Malformed text throws System.Text.Json's JsonException in this stub, not the
            // ArgumentException that Unity throws.
            using (var doc = JsonDocument.Parse(json)) Fill(obj, doc.RootElement);
            return obj;
        }

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if ((f.IsPublic && !f.IsNotSerialized) || f.IsDefined(typeof(SerializeField), false))
                    if (Serializable(f.FieldType)) yield return f;
        }
        static bool Serializable(Type t)
        {
            if (t.IsPrimitive || t == typeof(string) || t.IsEnum) return true;
            if (t.IsArray) return Serializable(t.GetElementType());
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
            // Fields that hold engine objects are left out of the JSON in this stub, unlike Unity,
            // which writes them as instance ID references.
            if (typeof(Object).IsAssignableFrom(t) || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsSerializable || (t.IsValueType && t.Namespace == "UnityEngine");
        }

        static void WriteObject(StringBuilder sb, object obj)
        {
            sb.Append('{');
            bool first = true;
            foreach (var f in Fields(obj.GetType()))
            {
                if (!first) sb.Append(',');
                first = false;
                sb.Append(JsonSerializer.Serialize(f.Name)).Append(':');
                WriteValue(sb, f.GetValue(obj), f.FieldType);
            }
            sb.Append('}');
        }
        static void WriteValue(StringBuilder sb, object v, Type t)
        {
            if (t == typeof(string)) sb.Append(JsonSerializer.Serialize((string)v ?? ""));
            else if (t == typeof(bool)) sb.Append((bool)v ? "true" : "false");
            else if (t == typeof(float)) sb.Append(((float)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t == typeof(double)) sb.Append(((double)v).ToString("R", CultureInfo.InvariantCulture));
            else if (t.IsEnum) sb.Append(Convert.ToInt64(v).ToString(CultureInfo.InvariantCulture));
            else if (t.IsPrimitive) sb.Append(Convert.ToString(v, CultureInfo.InvariantCulture));
            else if (t.IsArray || typeof(IList).IsAssignableFrom(t))
            {
                var element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                sb.Append('[');
                bool first = true;
                if (v != null)
                    foreach (var item in (IList)v)
                    {
                        if (!first) sb.Append(',');
                        first = false;
                        WriteValue(sb, item ?? Activator.CreateInstance(element, true), element);
                    }
                sb.Append(']');
            }
            else WriteObject(sb, v ?? Activator.CreateInstance(t, true));
        }

        static void Fill(object obj, JsonElement e)
        {
            if (e.ValueKind != JsonValueKind.Object) return;
            foreach (var f in Fields(obj.GetType()))
            {
                JsonElement v;
                if (e.TryGetProperty(f.Name, out v)) f.SetValue(obj, Read(v, f.FieldType, f.GetValue(obj)));
            }
        }
        static object Read(JsonElement v, Type t, object current)
        {
            if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Null ? "" : v.GetRawText();
            if (t == typeof(bool)) return v.ValueKind == JsonValueKind.True;
            if (t.IsEnum) return Enum.ToObject(t, v.GetInt64());
            if (t.IsPrimitive) return v.ValueKind == JsonValueKind.Number ? Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture) : current;
            if (t.IsArray || typeof(IList).IsAssignableFrom(t))
            {
                if (v.ValueKind != JsonValueKind.Array) return current;
                var element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(element));
                foreach (var item in v.EnumerateArray()) list.Add(Read(item, element, element.IsValueType ? Activator.CreateInstance(element) : null));
                if (!t.IsArray) return list;
                var array = Array.CreateInstance(element, list.Count);
                list.CopyTo(array, 0);
                return array;
            }
            if (v.ValueKind != JsonValueKind.Object) return current;
            var obj = current ?? Activator.CreateInstance(t, true);
            Fill(obj, v);
            return obj;
        }
    }
}
