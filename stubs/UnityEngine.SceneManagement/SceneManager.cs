// Stand-in for the Unity engine's SceneManagement: scenes are built in code by the player (Engine.Scenes).
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public sealed class SceneData
    {
        public string name;
        public readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public string name { get { return data != null ? data.name : null; } }
    }

    public static class SceneManager
    {
        internal static SceneData active;
        public static UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static Scene GetActiveScene() { return new Scene(active); }
        // As in Unity, the load happens at the end of the frame.
        public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }
        public static void LoadScene(string sceneName, LoadSceneMode mode) { Engine.RequestLoad(sceneName, mode, null); }
        public static AsyncOperation LoadSceneAsync(string sceneName) { return Engine.RequestAsyncLoad(sceneName); }
        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            var op = new AsyncOperation();
            foreach (var s in Engine.LoadedScenes)
                if (s.name == sceneName || (Engine.SceneAliases.ContainsKey(sceneName) && Engine.SceneAliases[sceneName] == s.name)) { Engine.Unload(s); break; }
            // Unlike Unity, where unloading runs over later frames, the returned operation is
            // already done when this method returns, even when no loaded scene matches the name.
            op.Complete();
            return op;
        }
    }
}
