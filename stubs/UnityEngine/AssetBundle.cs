// Replacement for Unity's AssetBundle: a bundle file here is plain text, one asset a line ("kind name [tag]"),
// '#' starting a comment. Loading it makes blank placeholder assets of the shape the scripts read: "item" a prefab
// with a box collider and a renderer (tagged), "material" a material ("material name r g b"), "button" a UI
// button prefab with an image (and a child item for basic and architectural pieces), "bundle" a name that the
// bundle's AssetBundleManifest lists. Loading the same bundle again gives new assets, as after Unload in Unity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public partial class AssetBundle : Object
    {
        readonly List<Object> assets = new List<Object>();

        // The bundle in these bytes, or null (with Unity's error) when they are not one.
        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            var bundle = new AssetBundle();
            var manifest = new AssetBundleManifest { name = "AssetBundleManifest" };
            foreach (var raw in Encoding.UTF8.GetString(binary ?? new byte[0]).Split('\n'))
            {
                var line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                var w = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length < 2 || !bundle.Add(w, manifest))
                {
                    Debug.LogError("Failed to decompress data for the AssetBundle 'Memory'.");
                    return null;
                }
            }
            if (manifest.bundles.Count > 0) bundle.assets.Add(manifest);
            return bundle.assets.Count > 0 ? bundle : null;
        }

        bool Add(string[] w, AssetBundleManifest manifest)
        {
            switch (w[0])
            {
                case "bundle": manifest.bundles.Add(w[1]); return true;
                case "item": assets.Add(Item(w[1], w.Length > 2 ? w[2] : "Untagged")); return true;
                case "button": assets.Add(ButtonPrefab(w[1])); return true;
                case "prefab": return AddPrefab(w);
                case "material":
                    if (w.Length < 5) return false;
                    var c = w.Skip(2).Take(3).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToArray();
                    assets.Add(new Material(Shader.Find("Standard")) { name = w[1], color = new Color(c[0], c[1], c[2]) });
                    return true;
            }
            return false;
        }

        static GameObject Item(string name, string tag)
        {
            return Engine.Asset(() =>
            {
                var go = new GameObject(name) { tag = tag };
                go.AddComponent<BoxCollider>();
                go.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Default-Material" };
                return go;
            });
        }

        static GameObject ButtonPrefab(string name)
        {
            return Engine.Asset(() =>
            {
                var go = new GameObject(name, typeof(RectTransform));
                var sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f), 100);
                sprite.name = name;
                go.AddComponent<UI.Image>().sprite = sprite;
                go.AddComponent<UI.Button>();
                if (name.Contains("basic") || name.Contains("architectural"))
                {
                    var child = Item(name, "Untagged");
                    child.transform.SetParent(go.transform, false);
                    child.transform.localScale = Vector3.one * 40f;
                }
                return go;
            });
        }

        IEnumerable<Object> Named(string name, Type type)
        {
            return assets.Where(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase) && (type == null || type.IsInstanceOfType(a)));
        }
        public Object LoadAsset(string name, Type type) { return Named(name, type).FirstOrDefault(); }
        public AssetBundleRequest LoadAssetAsync(string name) { return LoadAssetAsync(name, typeof(Object)); }
        public AssetBundleRequest LoadAssetAsync<T>(string name) { return LoadAssetAsync(name, typeof(T)); }
        public AssetBundleRequest LoadAssetAsync(string name, Type type) { return new AssetBundleRequest(Named(name, type).Take(1).ToArray()); }
        public AssetBundleRequest LoadAllAssetsAsync() { return new AssetBundleRequest(assets.ToArray()); }
        // The assets stay usable with false; true destroys them, as in Unity.
        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects) foreach (var a in assets) DestroyImmediate(a);
            destroyed = true;
        }
    }

    // Done at once: the assets are made when the bundle loads.
    public class AssetBundleRequest : AsyncOperation
    {
        readonly Object[] found;
        internal AssetBundleRequest(Object[] found) { this.found = found; Complete(); }
        public Object asset { get { return found.FirstOrDefault(); } }
        public Object[] allAssets { get { return found.ToArray(); } }
    }

    public class AssetBundleManifest : Object
    {
        internal readonly List<string> bundles = new List<string>();
        public string[] GetAllAssetBundles() { return bundles.ToArray(); }
    }

    // Nothing is cached on disk apart from what the game writes itself: the cache is always ready.
    public static class Caching
    {
        public static bool ready { get { return true; } }
    }

    public partial class WWW
    {
        AssetBundle bundle;
        // As in Unity, the same bundle object for each read of this download.
        public AssetBundle assetBundle
        {
            get
            {
                if (!isDone || !string.IsNullOrEmpty(error)) return null;
                if (bundle == null) bundle = AssetBundle.LoadFromMemory(bytes);
                return bundle;
            }
        }
        public static WWW LoadFromCacheOrDownload(string url, int version) { return new WWW(url); }
    }
}
