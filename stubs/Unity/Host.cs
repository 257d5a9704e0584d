// Stand-in for the Unity engine's player loop. Host is the entry the example and the tests call to do the engine's part:
// Frame(dt) runs one frame (Start, triggers, Update, Invoke, coroutines, LateUpdate, deferred destroys);
// scenes, Resources entries and layer names are registered by the host program.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class Host
    {
        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<GameObject> s_assets = new List<GameObject>();
        internal static readonly List<WeakReference<ScriptableObject>> s_scriptables = new List<WeakReference<ScriptableObject>>();
        static readonly HashSet<Component> s_awoken = new HashSet<Component>();
        static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<(MonoBehaviour owner, string method, float due, float repeat)> s_invokes = new List<(MonoBehaviour, string, float, float)>();
        static readonly List<(Object obj, float due)> s_destroys = new List<(Object, float)>();
        static readonly Dictionary<(Type, string, int), MethodInfo> s_methods = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>Every exception a script threw inside a message, as Unity logs them.</summary>
        public static readonly List<Exception> Errors = new List<Exception>();
        internal static int s_deferAwake;

        /// <summary>Creates a GameObject that is an asset (a prefab): never awakened, never found in scenes, only cloned.</summary>
        public static GameObject CreateAsset(string name, Transform parent = null, bool ui = false)
        {
            var go = new GameObject(name, true, ui);
            if (parent != null) go.transform.SetParent(parent, false);
            else s_assets.Add(go);
            return go;
        }
        /// <summary>Whether the object belongs to a prefab (an asset) rather than to a scene.</summary>
        public static bool IsAsset(GameObject go) => go.IsAsset;

        /// <summary>Creates a GameObject whose transform is a RectTransform (UI), in the scene or under an asset parent.</summary>
        public static GameObject CreateUI(string name, Transform parent = null)
        {
            if (parent != null && parent.gameObject.IsAsset) return CreateAsset(name, parent, true);
            var go = new GameObject(name, false, true);
            if (parent != null) go.transform.SetParent(parent, false);
            return go;
        }

        public static void Frame(float deltaTime)
        {
            // Time.time and Time.deltaTime advance by the raw step here, so timeScale has no
            // effect in this stub. In Unity both are multiplied by Time.timeScale, and a scale of
            // zero stops them.
            Time.deltaTime = deltaTime;
            Time.time += deltaTime;
            Time.frameCount++;
            foreach (var mb in s_pendingStart.ToArray())
                if (mb.m_destroyed) s_pendingStart.Remove(mb);
                else if (mb.isActiveAndEnabled) { s_pendingStart.Remove(mb); Send(mb, "Start"); }
            SceneManager.Process();
            Physics.Step();
            AI.NavMeshAgent.StepAll(deltaTime);
            foreach (var b in Running()) if (Runs(b)) Send(b, "Update");
            foreach (var inv in s_invokes.ToArray())
            {
                if (inv.due > Time.time + 1e-5f || !s_invokes.Contains(inv)) continue;
                s_invokes.Remove(inv);
                if (inv.owner.m_destroyed) continue;
                if (inv.repeat >= 0) s_invokes.Add((inv.owner, inv.method, inv.due + Math.Max(inv.repeat, 1e-4f), inv.repeat));
                Send(inv.owner, inv.method);
            }
            foreach (var co in s_coroutines.ToArray()) if (!co.m_done) Step(co);
            s_coroutines.RemoveAll(c => c.m_done);
            foreach (var b in Running()) if (Runs(b)) Send(b, "LateUpdate");
            foreach (var d in s_destroys.ToArray())
                if (d.due <= Time.time + 1e-5f) { s_destroys.Remove(d); DestroyNow(d.obj); }
            InputSystem.InputState.EndFrame();
        }

        /// <summary>Runs frames for the given time.</summary>
        public static void Run(float seconds, float deltaTime = 0.02f)
        {
            for (float t = 0; t < seconds - 1e-5f; t += deltaTime) Frame(deltaTime);
        }

        /// <summary>Destroys every object and forgets every registration: a fresh engine.</summary>
        public static void Reset()
        {
            // An object that a script creates while being destroyed (a singleton asked for in OnDestroy) goes too.
            for (int pass = 0; pass < 5 && s_objects.Any(g => !g.m_destroyed); pass++)
                foreach (var go in s_objects.ToArray()) if (go.transform.parent == null) DestroyNow(go);
            s_objects.Clear(); s_assets.Clear(); s_awoken.Clear(); s_pendingStart.Clear(); s_coroutines.Clear();
            s_invokes.Clear(); s_destroys.Clear(); Errors.Clear();
            s_scriptables.Clear(); // assets of the last engine are gone, as in a new session of Unity
            SceneManager.Reset(); Resources.Reset(); LayerMask.Reset();
            InputSystem.InputState.Reset();
            Time.time = 0; Time.frameCount = 0; Time.timeScale = 1;
        }

        /// <summary>The scripts and engine components (a VideoPlayer) that may get Update this frame.</summary>
        static IEnumerable<Behaviour> Running() => LiveObjects().SelectMany(g => g.m_components.OfType<Behaviour>()).ToList();
        /// <summary>A component switched off or destroyed earlier in the frame is skipped, as one not started yet.</summary>
        static bool Runs(Behaviour b) => b.isActiveAndEnabled && !b.m_destroyed && !(b is MonoBehaviour mb && s_pendingStart.Contains(mb));

        internal static IEnumerable<GameObject> LiveObjects() => s_objects.Where(g => !g.m_destroyed && !g.IsAsset).ToList();
        internal static IEnumerable<T> Live<T>(bool includeInactive) where T : Object
        {
            if (typeof(T) == typeof(GameObject)) return LiveObjects().Where(g => includeInactive || g.activeInHierarchy).Cast<T>();
            return LiveObjects().Where(g => includeInactive || g.activeInHierarchy).SelectMany(g => g.m_components.OfType<T>()).Where(c => !c.m_destroyed);
        }
        internal static bool HasAwoken(Component c) => s_awoken.Contains(c);

        internal static MethodInfo FindMethod(Type type, string name, int args)
        {
            var key = (type, name, args);
            if (s_methods.TryGetValue(key, out var m)) return m;
            for (var t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.GetParameters().Length == args && !x.IsGenericMethod);
            return s_methods[key] = m;
        }

        /// <summary>Calls a message (Awake, Update, OnTriggerEnter, an animation event...) by name, private ones too, as Unity does.</summary>
        public static object Send(object target, string message, params object[] args)
        {
            args ??= new object[] { null };
            var m = FindMethod(target.GetType(), message, args.Length) ?? (args.Length > 0 ? FindMethod(target.GetType(), message, 0) : null);
            if (m == null) return null;
            try
            {
                var result = m.Invoke(target, m.GetParameters().Length == 0 ? null : args);
                if (result is IEnumerator e && target is MonoBehaviour mb) mb.StartCoroutine(e);
                return result;
            }
            catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException); return null; }
        }

        internal static void Awaken(Component c)
        {
            if (!s_awoken.Add(c)) return;
            if (c is MonoBehaviour mb)
            {
                Send(c, "Awake");
                if (!c.m_destroyed && mb.enabled && c.gameObject.activeInHierarchy) Send(c, "OnEnable");
                s_pendingStart.Add(mb);
            }
        }

        internal static void ActivationChanged(GameObject go, bool active)
        {
            if (s_deferAwake > 0) return;
            var comps = new List<Component>();
            Gather(go, comps);
            foreach (var c in comps)
            {
                if (c.m_destroyed || c.gameObject.activeInHierarchy != active) continue;
                if (active)
                {
                    if (!s_awoken.Contains(c)) Awaken(c);
                    else if (c is MonoBehaviour mb && mb.enabled) Send(c, "OnEnable");
                }
                else if (c is MonoBehaviour mb && s_awoken.Contains(c))
                {
                    StopAllCoroutines(mb);
                    if (mb.enabled) Send(c, "OnDisable");
                }
            }
        }
        static void Gather(GameObject go, List<Component> list)
        {
            list.AddRange(go.m_components);
            foreach (Transform child in go.transform) if (child.gameObject.activeSelf) Gather(child.gameObject, list);
        }

        #region Coroutines and Invoke
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            var co = new Coroutine { m_owner = owner };
            co.m_stack.Push(routine);
            if (!owner.gameObject.activeInHierarchy) { Debug.LogWarning($"Coroutine couldn't be started because {owner.name} is inactive"); co.m_done = true; return co; }
            s_coroutines.Add(co);
            Step(co);
            return co;
        }
        static void Step(Coroutine co)
        {
            while (!co.m_done)
            {
                if (co.m_owner.m_destroyed || !co.m_owner.gameObject.activeInHierarchy) { co.m_done = true; return; }
                var w = co.m_wait;
                if (w is float until) { if (Time.time + 1e-5f < until) return; }
                else if (w is WaitUntil wu) { if (!wu.m_predicate()) return; }
                else if (w is Coroutine other) { if (!other.m_done) return; }
                else if (w is AsyncOperation op) { if (!op.isDone) return; }
                else if (w is NextFrame nf) { if (nf.frame >= Time.frameCount) return; }
                co.m_wait = null;
                var top = co.m_stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception ex) { Debug.LogException(ex); co.m_done = true; return; }
                if (!more)
                {
                    co.m_stack.Pop();
                    if (co.m_stack.Count == 0) co.m_done = true;
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: co.m_stack.Push(nested); break;
                    case WaitForSeconds ws: co.m_wait = Time.time + ws.m_seconds; break;
                    // This waits on Time.time, the simulated game clock, so a realtime wait ends
                    // only as the host runs frames. In Unity, WaitForSecondsRealtime counts
                    // unscaled real time whether or not frames are run.
                    case WaitForSecondsRealtime wr: co.m_wait = Time.time + wr.m_seconds; break;
                    case WaitUntil wu: co.m_wait = wu; break;
                    case Coroutine c: co.m_wait = c; break;
                    case AsyncOperation op: co.m_wait = op; break;
                    // WaitForEndOfFrame falls to this case, as null and any other yielded value
                    // do, so such a coroutine resumes in the next frame's coroutine pass. In Unity
                    // it resumes later in the same frame, after rendering.
                    default: co.m_wait = new NextFrame { frame = Time.frameCount }; break;
                }
            }
        }
        sealed class NextFrame { public int frame; }
        internal static void StopCoroutine(Coroutine co) { if (co != null) co.m_done = true; }
        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in s_coroutines) if (co.m_owner == owner && co.m_stack.Contains(routine)) co.m_done = true;
        }
        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in s_coroutines) if (ReferenceEquals(co.m_owner, owner)) co.m_done = true;
        }
        internal static void Invoke(MonoBehaviour owner, string method, float time, float repeat) => s_invokes.Add((owner, method, Time.time + time, repeat));
        internal static void CancelInvoke(MonoBehaviour owner, string method) => s_invokes.RemoveAll(i => ReferenceEquals(i.owner, owner) && (method == null || i.method == method));
        #endregion

        #region Destroy
        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj is null) return;
            s_destroys.Add((obj, Time.time + t));
        }
        internal static void DestroyNow(Object obj)
        {
            if (obj is null || obj.m_destroyed) return;
            if (obj is GameObject go)
            {
                var comps = new List<Component>();
                GatherAll(go, comps);
                bool active = go.activeInHierarchy && !go.IsAsset;
                foreach (var c in comps)
                    if (c is MonoBehaviour mb && s_awoken.Contains(c) && active && mb.enabled && c.gameObject.activeInHierarchy) Send(c, "OnDisable");
                foreach (var c in comps) if (s_awoken.Contains(c)) Send(c, "OnDestroy");
                foreach (var c in comps) Forget(c);
                foreach (var c in comps) if (c is Transform t) { t.gameObject.m_destroyed = true; s_objects.Remove(t.gameObject); }
                go.transform.m_parent?.m_children.Remove(go.transform);
                go.transform.m_parent = null;
                s_assets.Remove(go);
            }
            else if (obj is Component c)
            {
                if (c is Transform) { DestroyNow(c.gameObject); return; }
                if (c is MonoBehaviour mb && s_awoken.Contains(c) && mb.isActiveAndEnabled) Send(c, "OnDisable");
                if (s_awoken.Contains(c)) Send(c, "OnDestroy");
                Forget(c);
                c.gameObject.m_components.Remove(c);
            }
            else
            {
                Send(obj, "OnDestroy");
                obj.m_destroyed = true;
            }
        }
        static void Forget(Component c)
        {
            c.m_destroyed = true;
            s_awoken.Remove(c);
            if (c is MonoBehaviour mb) { StopAllCoroutines(mb); CancelInvoke(mb, null); s_pendingStart.Remove(mb); }
        }
        static void GatherAll(GameObject go, List<Component> list)
        {
            list.AddRange(go.m_components);
            foreach (Transform child in go.transform) GatherAll(child.gameObject, list);
        }
        #endregion
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal object m_wait;
        internal bool m_done;
    }
    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal float m_seconds; public WaitForSeconds(float seconds) { m_seconds = seconds; } }
    public sealed class WaitForSecondsRealtime : YieldInstruction { internal float m_seconds; public WaitForSecondsRealtime(float time) { m_seconds = time; } }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }
    public sealed class WaitUntil : YieldInstruction
    {
        internal Func<bool> m_predicate;
        public WaitUntil(Func<bool> predicate) { m_predicate = predicate; }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static int frameCount { get; internal set; }
        public static float timeScale { get; set; } = 1;
    }
}
