// Replacement for Unity's AssetBundle, one more line kind: "prefab NAME SCRIPT field=asset,asset ..." is a
// prefab holding the game's script SCRIPT, whose array fields list assets named before it in the same bundle
// (as the old bundles' AssetBundleManager prefab listed their buttons, items and materials).
using System;
using System.Linq;

namespace UnityEngine
{
    public partial class AssetBundle
    {
        bool AddPrefab(string[] w)
        {
            var type = w.Length < 3 ? null : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(w[2])).FirstOrDefault(t => t != null);
            if (type == null || !typeof(Component).IsAssignableFrom(type)) return false;
            var go = Engine.Asset(() => new GameObject(w[1]));
            var script = go.AddComponent(type);
            foreach (var pair in w.Skip(3).Select(x => x.Split('=')))
            {
                var field = type.GetField(pair[0]);
                var kind = field?.FieldType.GetElementType();
                if (kind == null) return false;
                var found = pair[1].Split(',').Select(n => assets.FirstOrDefault(a => a.name == n && kind.IsInstanceOfType(a))).ToArray();
                if (found.Contains(null)) return false;
                var array = Array.CreateInstance(kind, found.Length);
                Array.Copy(found, array, found.Length);
                field.SetValue(script, array);
            }
            assets.Add(go);
            return true;
        }
    }
}
