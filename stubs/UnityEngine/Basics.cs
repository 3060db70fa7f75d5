// Stand-in for the Unity engine: Debug, Time (fixed 1/60 s frames), Application, Screen, PlayerPrefs,
// Resources (filled by the player), LayerMask and Animator (state only).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
    }

    public static class Time
    {
        public const float Step = 1f / 60f;
        static int frames;
        /// <summary>
        /// Always one fixed step, unlike Unity, where deltaTime is the measured length of the last
        /// frame.
        /// </summary>
        public static float deltaTime { get { return Step; } }
        public static float time { get { return frames * Step; } }
        internal static void Advance() { frames++; }
    }

    public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, WebGLPlayer = 17 }

    public static class Application
    {
        static string Root { get { return Path.GetFullPath(Environment.GetEnvironmentVariable("UNITY_DATA") ?? ".playerdata"); } }
        static string Dir(string sub) { var d = Path.Combine(Root, sub).Replace('\\', '/'); Directory.CreateDirectory(d); return d; }
        // The game runs as it would in the editor on the developers' Macs.
        public static RuntimePlatform platform { get { return RuntimePlatform.OSXEditor; } }
        public static string version { get { return "1.0"; } }
        public static string persistentDataPath { get { return Dir("persistent"); } }
        public static string dataPath { get { return Dir("data"); } }
        public static string streamingAssetsPath { get { return Dir("data/StreamingAssets"); } }
        public static bool isQuitting;
        /// <summary>
        /// Unity ignores Quit when running in the editor, which platform reports here; this stub
        /// still sends OnApplicationQuit.
        /// </summary>
        public static void Quit() { isQuitting = true; Engine.Quit(); }
    }

    public class Screen
    {
        public static int width { get { return 1080; } }
        public static int height { get { return 1920; } }
        // a 5.5-inch phone's screen
        public static float dpi { get { return 401f; } }
        public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
    }

    public static class PlayerPrefs
    {
        static Dictionary<string, JsonElement> values;
        static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (values == null)
                    values = File.Exists(FilePath) ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) : new Dictionary<string, JsonElement>();
                return values;
            }
        }
        static void Set(string key, object value)
        {
            Values[key] = JsonSerializer.SerializeToElement(value);
            // The file is rewritten on every set, whereas Unity writes PlayerPrefs to disk only on
            // Save or when the player quits.
            File.WriteAllText(FilePath, JsonSerializer.Serialize(values));
        }
        // Forgets what was read, so that the next use reads the file again (a new start of the player).
        public static void Reload() { values = null; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue)
        {
            JsonElement e; return Values.TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }
        public static void DeleteKey(string key) { if (Values.Remove(key)) File.WriteAllText(FilePath, JsonSerializer.Serialize(values)); }
    }

    public static class Resources
    {
        // What the game's Resources folders held, registered by the player by path.
        public static readonly Dictionary<string, Object> Registry = new Dictionary<string, Object>();
        public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type systemTypeInstance)
        {
            Object o;
            if (!Registry.TryGetValue(path, out o)) return null;
            if (o is GameObject go && typeof(Component).IsAssignableFrom(systemTypeInstance)) return go.GetComponent(systemTypeInstance);
            return systemTypeInstance.IsInstanceOfType(o) ? o : null;
        }
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }

    public struct LayerMask
    {
        // Unity's built-in layers and the ones the game's project settings name.
        public static readonly List<string> Names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "", "basic" };
        public int value;
        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int intVal) { return new LayerMask { value = intVal }; }
        public static int NameToLayer(string layerName) { return Names.IndexOf(layerName); }
    }

    public class Animator : Behaviour
    {
        public string state;
        public readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        public void Play(string stateName) { state = stateName; }
        public void SetBool(string name, bool value) { bools[name] = value; }
    }
}
