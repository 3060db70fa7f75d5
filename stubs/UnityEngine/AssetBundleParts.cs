// Replacement for AssetBundle (continued): the lines that give a placeholder item the parts its prefab has.
// "child NAME x y z" puts an empty child at that local position under the last item; "comp TYPE member=value ..."
// adds the component TYPE (a script of the game or an engine type) to the last item, or sets members of the one there.
// A value is a number, true/false, an enum name, x,y,z for a Vector3, or for an object member the name of the item, of
// one of its children, or of an asset above it in the bundle.
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public partial class AssetBundle
    {
        GameObject item;

        bool Child(string[] w)
        {
            if (item == null || w.Length < 5) return false;
            var child = Engine.Asset(() => new GameObject(w[1]));
            child.transform.SetParent(item.transform, false);
            child.transform.localPosition = new Vector3(F(w[2]), F(w[3]), F(w[4]));
            return true;
        }

        bool Comp(string[] w)
        {
            var type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => new[] { a.GetType(w[1]), a.GetType("UnityEngine." + w[1]), a.GetType("UnityEngine.AI." + w[1]) })
                .FirstOrDefault(t => t != null && typeof(Component).IsAssignableFrom(t));
            if (item == null || type == null) return false;
            var c = item.GetComponent(type) ?? item.AddComponent(type);
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var pair in w.Skip(2).Select(p => p.Split('=')))
            {
                FieldInfo field = null; PropertyInfo property = null;
                for (var t = type; t != null && field == null && property == null; t = t.BaseType)
                {
                    field = t.GetField(pair[0], flags);
                    property = t.GetProperty(pair[0], flags);
                }
                var memberType = field != null ? field.FieldType : property?.PropertyType;
                if (pair.Length != 2 || memberType == null) return false;
                var value = Value(pair[1], memberType);
                if (field != null) field.SetValue(c, value); else property.SetValue(c, value);
            }
            return true;
        }

        object Value(string s, Type t)
        {
            if (t == typeof(Vector3)) { var v = s.Split(',').Select(F).ToArray(); return new Vector3(v[0], v[1], v[2]); }
            if (t.IsEnum) return Enum.Parse(t, s);
            if (!typeof(Object).IsAssignableFrom(t)) return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
            var go = item.GetComponentsInChildren<Transform>(true).Select(x => x.gameObject).FirstOrDefault(g => g.name == s)
                ?? assets.OfType<GameObject>().FirstOrDefault(a => a.name == s);
            return t == typeof(GameObject) ? go : go?.GetComponent(t);
        }
        static float F(string s) { return float.Parse(s, CultureInfo.InvariantCulture); }
    }
}
