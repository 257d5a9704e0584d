// Stand-in for Unity's scene management and Resources: scenes and resource entries are the host's,
// registered by the host program (the example) as builders and objects.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene : IEquatable<Scene>
    {
        internal int m_handle;
        public string name => SceneManager.Info(this)?.name;
        public int buildIndex => SceneManager.Info(this)?.index ?? -1;
        public bool isLoaded => SceneManager.s_loaded.Contains(m_handle);
        public bool IsValid() => m_handle != 0;
        public GameObject[] GetRootGameObjects() { var self = this; return Host.LiveObjects().Where(g => g.transform.parent == null && g.m_scene == self).ToArray(); }
        public static bool operator ==(Scene a, Scene b) => a.m_handle == b.m_handle;
        public static bool operator !=(Scene a, Scene b) => a.m_handle != b.m_handle;
        public bool Equals(Scene o) => m_handle == o.m_handle;
        public override bool Equals(object o) => o is Scene s && Equals(s);
        public override int GetHashCode() => m_handle;
    }

    public static class SceneManager
    {
        internal sealed class SceneInfo { public int index; public string name; public Action build; public int handle; }
        static readonly List<SceneInfo> s_registered = new List<SceneInfo>();
        internal static readonly List<int> s_loaded = new List<int>();
        static readonly List<(AsyncOperation op, Action work)> s_pending = new List<(AsyncOperation, Action)>();
        static int s_nextHandle = 1;
        static Scene s_active;
        internal static Scene? s_building;
        internal static Scene s_dontDestroy = new Scene { m_handle = -1 };

        static SceneManager() { Reset(); }

        internal static void Reset()
        {
            s_registered.Clear(); s_loaded.Clear(); s_pending.Clear();
            s_active = new Scene { m_handle = s_nextHandle++ };
            s_loaded.Add(s_active.m_handle);
            s_registered.Add(new SceneInfo { index = 0, name = "Untitled", handle = s_active.m_handle });
        }

        /// <summary>Host: registers the builder of a scene under its build index and name.</summary>
        public static void Register(int buildIndex, string name, Action build) =>
            s_registered.Add(new SceneInfo { index = buildIndex, name = name, build = build });

        internal static SceneInfo Info(Scene s) => s_registered.FirstOrDefault(i => i.handle == s.m_handle && i.handle != 0);
        static SceneInfo Find(int index) => s_registered.FirstOrDefault(i => i.index == index && i.build != null) ?? throw new ArgumentException($"Scene with build index {index} is not registered");
        static SceneInfo Find(string name) => s_registered.FirstOrDefault(i => i.name == name && i.build != null) ?? throw new ArgumentException($"Scene '{name}' is not registered");

        public static int sceneCount => s_loaded.Count;
        public static Scene GetActiveScene() => s_active;
        /// <summary>
        /// Any scene is accepted and true is returned, even for one that is not loaded, unlike
        /// Unity, which returns false for a scene that is not loaded.
        /// </summary>
        public static bool SetActiveScene(Scene s) { s_active = s; return true; }
        public static Scene GetSceneByName(string name) => new Scene { m_handle = s_registered.FirstOrDefault(i => i.name == name && s_loaded.Contains(i.handle))?.handle ?? 0 };
        public static Scene GetSceneAt(int i) => new Scene { m_handle = s_loaded[i] };

        /// <summary>
        /// The scene is built within this call, unlike Unity, where LoadScene takes effect on the
        /// next frame.
        /// </summary>
        public static void LoadScene(int index, LoadSceneMode mode = LoadSceneMode.Single) => Load(Find(index), mode);
        public static void LoadScene(string name, LoadSceneMode mode = LoadSceneMode.Single) => Load(Find(name), mode);
        public static AsyncOperation LoadSceneAsync(int index, LoadSceneMode mode = LoadSceneMode.Single) => Queue(() => Load(Find(index), mode));
        public static AsyncOperation LoadSceneAsync(string name, LoadSceneMode mode = LoadSceneMode.Single) => Queue(() => Load(Find(name), mode));
        /// <summary>
        /// The last loaded scene can be unloaded too, and an index that is not loaded gives an
        /// operation that does nothing, unlike Unity, which refuses to unload the only loaded
        /// scene.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(int index) => Queue(() => Unload(s_registered.FirstOrDefault(i => i.index == index && s_loaded.Contains(i.handle))));

        static AsyncOperation Queue(Action work)
        {
            var op = new AsyncOperation();
            s_pending.Add((op, work));
            return op;
        }

        /// <summary>Runs once a frame: a pending operation first reaches 0.9, then completes once its activation is allowed.</summary>
        internal static void Process()
        {
            foreach (var p in s_pending.ToArray())
            {
                if (p.op.progress < 0.9f) { p.op.progress = 0.9f; continue; }
                if (!p.op.allowSceneActivation) continue;
                s_pending.Remove(p);
                p.work();
                p.op.progress = 1f;
                p.op.isDone = true;
            }
        }

        static void Load(SceneInfo info, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
                foreach (int h in s_loaded.ToArray()) Unload(s_registered.FirstOrDefault(i => i.handle == h));
            if (info.handle != 0 && s_loaded.Contains(info.handle)) info = new SceneInfo { index = info.index, name = info.name, build = info.build };
            info.handle = s_nextHandle++;
            if (!s_registered.Contains(info)) s_registered.Add(info);
            var scene = new Scene { m_handle = info.handle };
            s_loaded.Add(info.handle);
            if (mode == LoadSceneMode.Single || s_loaded.Count == 1) s_active = scene;
            Build(scene, info.build);
        }

        /// <summary>Runs a builder with the new scene as the target of the objects it creates; they awake once all exist.</summary>
        internal static void Build(Scene scene, Action build)
        {
            var previous = s_building;
            int before = Host.s_objects.Count;
            s_building = scene;
            Host.s_deferAwake++;
            try { build(); }
            finally { Host.s_deferAwake--; s_building = previous; }
            if (Host.s_deferAwake == 0)
                foreach (var root in Host.s_objects.Skip(before).Where(g => g.transform.parent == null && !g.m_destroyed).ToList())
                    if (root.activeSelf) Host.ActivationChanged(root, true);
        }

        static void Unload(SceneInfo info)
        {
            if (info == null) return;
            var scene = new Scene { m_handle = info.handle };
            foreach (var root in scene.GetRootGameObjects()) Host.DestroyNow(root);
            s_loaded.Remove(info.handle);
            if (s_active == scene && s_loaded.Count > 0) s_active = new Scene { m_handle = s_loaded[0] };
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        public float progress { get; internal set; }
        public bool allowSceneActivation { get; set; } = true;
    }

    public static class Resources
    {
        static readonly List<(string path, Object obj)> s_entries = new List<(string, Object)>();
        internal static void Reset() => s_entries.Clear();

        /// <summary>Host: puts an object in the Resources folder under a path (without extension).</summary>
        public static void Register(string path, Object obj) => s_entries.Add((path, obj));

        public static Object Load(string path) => s_entries.LastOrDefault(e => e.path == path && e.obj).obj;
        public static Object Load(string path, Type type) => s_entries.LastOrDefault(e => e.path == path && e.obj && type.IsInstanceOfType(Pick(e.obj, type))).obj is Object o ? Pick(o, type) : null;
        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));
        public static T[] LoadAll<T>(string path) where T : Object =>
            s_entries.Where(e => (path == "" || e.path == path || e.path.StartsWith(path.TrimEnd('/') + "/")) && e.obj && Pick(e.obj, typeof(T)) is T)
                .Select(e => (T)Pick(e.obj, typeof(T))).ToArray();
        static Object Pick(Object o, Type type) => type.IsInstanceOfType(o) ? o : o is GameObject g && typeof(Component).IsAssignableFrom(type) ? g.GetComponent(type) : null;

        public static T[] FindObjectsOfTypeAll<T>() where T : Object
        {
            var all = new List<Object>();
            foreach (var w in Host.s_scriptables) if (w.TryGetTarget(out var so) && so) all.Add(so);
            all.AddRange(s_entries.Select(e => e.obj).Where(o => o));
            foreach (var go in Host.s_assets.Concat(Host.LiveObjects().Where(g => g.transform.parent == null)).ToList())
                if (go) { all.Add(go); all.AddRange(go.GetComponentsInChildren<Component>(true)); all.AddRange(go.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject)); }
            return all.OfType<T>().Distinct().ToArray();
        }
    }
}
