// Stand-in for UnityEngine.SceneManagement (Scene, SceneManager, LoadSceneMode) and UnityEngine.AsyncOperation.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
    }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    internal sealed class SceneData
    {
        internal string name;
        internal bool isLoaded;
        internal readonly List<GameObject> roots = new List<GameObject>();
    }

    public struct Scene
    {
        internal readonly SceneData data;
        internal Scene(SceneData data) { this.data = data; }
        public bool isLoaded => data != null && data.isLoaded;
        /// <summary>
        /// Unlike Unity, where a scene can be valid while it is still loading, this stub treats
        /// only a loaded scene as valid.
        /// </summary>
        public bool IsValid() => isLoaded;
        public GameObject[] GetRootGameObjects() => data == null ? new GameObject[0] : data.roots.Where(go => !go.destroyed).ToArray();
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public override bool Equals(object o) => o is Scene s && s.data == data;
        public override int GetHashCode() => data?.GetHashCode() ?? 0;
    }

    public static class SceneManager
    {
        internal static readonly Dictionary<string, Action> buildSettings = new Dictionary<string, Action>();
        static readonly List<SceneData> loaded = new List<SceneData>();
        static readonly List<(AsyncOperation op, Action work)> due = new List<(AsyncOperation, Action)>();
        static SceneData active, building, dontDestroy;

        internal static SceneData TargetScene => Host.prefabDepth > 0 ? null : building ?? active;
        internal static IEnumerable<SceneData> AllScenes => dontDestroy == null ? loaded : loaded.Append(dontDestroy);
        internal static Scene DontDestroyOnLoadScene => new Scene(dontDestroy ??= new SceneData { name = "DontDestroyOnLoad", isLoaded = true });

        public static int sceneCount => loaded.Count;
        public static Scene GetSceneAt(int index) => new Scene(loaded[index]);
        public static Scene GetSceneByName(string name) => new Scene(loaded.FirstOrDefault(s => s.name == name));
        public static bool SetActiveScene(Scene scene) { if (!scene.isLoaded) return false; active = scene.data; return true; }
        /// <summary>
        /// A child object or an unloaded scene is silently ignored here, where Unity reports an
        /// error.
        /// </summary>
        public static void MoveGameObjectToScene(GameObject go, Scene scene) { if (go.transform.parent is null && scene.isLoaded) go.JoinScene(scene.data); }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            if (!buildSettings.ContainsKey(sceneName))
            {
                Debug.LogError($"Scene '{sceneName}' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            return Due(() => Load(sceneName, mode));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene) => Due(() => Unload(scene.data));

        /// <summary>
        /// Unlike Unity, nothing loads in the background here. The queued work runs only when the
        /// host calls ProcessDue, and isDone stays false until then.
        /// </summary>
        static AsyncOperation Due(Action work) { var op = new AsyncOperation(); due.Add((op, work)); return op; }

        internal static void ProcessDue()
        {
            var work = due.ToList();
            due.Clear();
            foreach (var (op, action) in work) { action(); op.isDone = true; }
        }

        internal static void Load(string name, LoadSceneMode mode, Action build = null)
        {
            if (mode == LoadSceneMode.Single) foreach (SceneData s in loaded.ToList()) Unload(s);
            var data = new SceneData { name = name };
            loaded.Add(data);
            building = data;
            try { (build ?? buildSettings[name])(); }
            finally { building = null; }
            data.isLoaded = true;
            if (mode == LoadSceneMode.Single || active == null) active = data;
            foreach (GameObject root in data.roots.ToList()) Host.Awaken(root);
        }

        internal static void Unload(SceneData data)
        {
            if (data == null || !data.isLoaded) return;
            foreach (GameObject root in data.roots.ToList()) Host.DestroyNow(root);
            data.isLoaded = false;
            loaded.Remove(data);
            if (data == dontDestroy) dontDestroy = null;
            if (active == data) active = loaded.FirstOrDefault();
        }

        internal static void Clear() { buildSettings.Clear(); loaded.Clear(); due.Clear(); active = building = dontDestroy = null; }
    }
}
