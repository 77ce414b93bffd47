// Stand-in for the Unity engine: the host API (paths, scene table, frame loop) and the per-frame message and coroutine scheduling.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static partial class Engine
    {
        public static string ResourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
        public static string PersistentDataPath = Path.Combine(Path.GetTempPath(), "unity-player-data");
        /// <summary>Scene name -> the MonoBehaviour classes created at its root, one GameObject each.</summary>
        public static readonly Dictionary<string, Type[]> Scenes = new Dictionary<string, Type[]>();
        /// <summary>Where Debug writes; the process's real standard output unless the host sets another.</summary>
        public static TextWriter Out = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };

        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<(Object obj, float at)> pendingDestroys = new List<(Object, float)>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly List<Invocation> invokes = new List<Invocation>();
        internal class Invocation { public MonoBehaviour owner; public string name; public float at, repeat; }
        static bool endOfFrame;

        public static void Run(float seconds, float frameSeconds = 1 / 30f)
        {
            for (float t = 0; t < seconds - 1e-4f; t += frameSeconds) Tick(frameSeconds);
        }

        public static void Tick(float seconds)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = seconds;
            Time.unscaledTime += seconds;
            // deltaTime is the given step times timeScale with no upper limit, while Unity clamps
            // it to Time.maximumDeltaTime.
            Time.deltaTime = seconds * Time.timeScale;
            Time.time += Time.deltaTime;
            Input.NextFrame();
            LoadPendingScene();

            List<Component> live = null;
            for (int pass = 0; pass < 10; pass++)
            {
                live = Live();
                var fresh = live.OfType<MonoBehaviour>().Where(b => !b.started && b.enabled).ToList();
                if (fresh.Count == 0) break;
                foreach (var mb in fresh)
                    if (!mb.started && mb.isActiveAndEnabled && !mb.destroyed)
                    {
                        mb.started = true;
                        if (SendMessage(mb, "Start") is IEnumerator e) StartCoroutine(mb, e, null);
                    }
            }
            // FixedUpdate runs once per tick with the frame's deltaTime, whereas Unity runs it
            // zero or more times per frame at its fixed timestep.
            Each(live, "FixedUpdate");
            Each(live, "Update");
            foreach (var a in live.OfType<Animator>())
                if (a.enabled && !a.destroyed && a.gameObject.activeInHierarchy) a.Advance();
            foreach (var inv in invokes.ToArray())
                if (Time.time >= inv.at && invokes.Contains(inv))
                {
                    if (inv.repeat > 0) inv.at += inv.repeat; else invokes.Remove(inv);
                    if (inv.owner) SendMessage(inv.owner, inv.name, null, true);
                    else invokes.Remove(inv);
                }
            foreach (var co in coroutines.ToArray())
                if (!co.done && co.wait is not WaitForEndOfFrame && Ready(co)) Step(co);
            Each(live, "LateUpdate");
            endOfFrame = true;
            foreach (var co in coroutines.ToArray())
                if (!co.done && co.wait is WaitForEndOfFrame && Time.frameCount >= co.readyFrame) Step(co);
            endOfFrame = false;
            coroutines.RemoveAll(c => c.done);
            foreach (var d in pendingDestroys.ToArray())
                if (d.at <= Time.time) { pendingDestroys.Remove(d); if (d.obj) d.obj.DestroyNow(); }
        }

        static List<Component> Live() => objects.ToArray().Where(g => g.activeInHierarchy).SelectMany(g => g.components.ToArray()).ToList();

        static void Each(List<Component> live, string message)
        {
            foreach (var c in live)
                if (c is MonoBehaviour mb && mb.started && !mb.destroyed && mb.isActiveAndEnabled) SendMessage(mb, message);
        }

        /// <summary>Destroys every object and resets time, input, caches and preferences (for tests).</summary>
        public static void Reset()
        {
            foreach (var g in objects.ToArray()) if (g.transform.parent == null) g.DestroyNow();
            objects.Clear();
            pendingDestroys.Clear();
            coroutines.Clear();
            invokes.Clear();
            Time.Reset();
            Input.Reset();
            Resources.cache.Clear();
            PlayerPrefs.prefs = null;
            SceneManager.active = new Scene();
            pendingScene = null;
            pointerTarget = null;
            QuitRequested = false;
        }

        // ---- messages ----
        static readonly Dictionary<(Type, string, bool), MethodInfo> methods = new Dictionary<(Type, string, bool), MethodInfo>();

        // The most derived method of that name taking no parameter, or (withArg) one parameter if there is one.
        internal static MethodInfo FindMethod(Type type, string name, bool withArg = false)
        {
            if (methods.TryGetValue((type, name, withArg), out var m)) return m;
            for (var t = type; m == null && t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var all = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Where(x => x.Name == name && !x.IsGenericMethod);
                m = (withArg ? all.FirstOrDefault(x => x.GetParameters().Length == 1) : null) ?? all.FirstOrDefault(x => x.GetParameters().Length == 0);
            }
            return methods[(type, name, withArg)] = m;
        }

        /// <summary>Calls a message method by name; exceptions are logged. Returns what the method returned.</summary>
        internal static object SendMessage(object target, string name, object arg = null, bool required = false)
        {
            var m = FindMethod(target.GetType(), name, arg != null);
            if (m == null)
            {
                if (required) Debug.LogError($"{target}: no method named {name}");
                return null;
            }
            try
            {
                return m.Invoke(target, m.GetParameters().Length == 0 ? null : new[] { arg });
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
                return null;
            }
        }

        internal static void Activate(MonoBehaviour mb)
        {
            if (mb.gameObject.asset) return;
            if (!mb.awoken) { mb.awoken = true; SendMessage(mb, "Awake"); }
            if (mb.enabled && !mb.onEnabled && !mb.destroyed && mb.gameObject.activeInHierarchy) { mb.onEnabled = true; SendMessage(mb, "OnEnable"); }
        }

        internal static void Deactivate(MonoBehaviour mb, bool stopCoroutines = true)
        {
            if (mb.onEnabled) { mb.onEnabled = false; SendMessage(mb, "OnDisable"); }
            if (stopCoroutines) StopCoroutines(c => c.owner == mb);
        }

        // Sends Awake/OnEnable or OnDisable through a subtree whose active-in-hierarchy state changed.
        internal static void ActiveChanged(GameObject go, bool was)
        {
            bool now = go.activeInHierarchy;
            if (was != now && !go.asset) Walk(go, now);
        }
        static void Walk(GameObject go, bool on)
        {
            foreach (var mb in go.components.OfType<MonoBehaviour>().ToArray())
                if (on) Activate(mb); else Deactivate(mb);
            foreach (var child in go.transform.children.ToArray())
                if (child.gameObject.active) Walk(child.gameObject, on);
        }

        // ---- coroutines ----
        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{owner.name}' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, name = name, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co);
            return co;
        }

        internal static void StopCoroutines(Predicate<Coroutine> match)
        {
            foreach (var c in coroutines) if (match(c)) c.done = true;
        }

        static bool Ready(Coroutine co) => Time.frameCount >= co.readyFrame && co.wait switch
        {
            WaitForSeconds => Time.time >= co.until,
            Coroutine c => c.done,
            AsyncOperation op => op.isDone,
            _ => true,
        };

        // Runs a coroutine up to its next wait; a finished coroutine lets those waiting on it go on at once.
        static void Step(Coroutine co)
        {
            while (!co.done)
            {
                if (!co.owner) { co.done = true; break; }
                var e = co.stack.Peek();
                try
                {
                    if (!e.MoveNext())
                    {
                        co.stack.Pop();
                        co.done = co.stack.Count == 0;
                        continue;
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogException(ex);
                    co.done = true;
                    break;
                }
                var y = e.Current;
                if (y is IEnumerator sub) { co.stack.Push(sub); continue; }
                if (y is Coroutine c && c.done) continue;
                co.wait = y;
                // As in Unity, each wait joins the end of the frame's list: coroutines resume in the order they last yielded.
                coroutines.Remove(co);
                coroutines.Add(co);
                co.readyFrame = y is WaitForEndOfFrame && !endOfFrame ? Time.frameCount : Time.frameCount + 1;
                if (y is WaitForSeconds w) co.until = Time.time + w.seconds;
                return;
            }
            foreach (var w in coroutines.ToArray())
                if (!w.done && w.wait == co) Step(w);
        }

        // ---- scenes ----
        static string pendingScene;
        static AsyncOperation pendingOp;

        internal static AsyncOperation RequestScene(string name)
        {
            if (name == null || !Scenes.ContainsKey(name))
            {
                Debug.LogError($"Scene '{name}' is not in the scene table; staying in '{SceneManager.active.name}'.");
                return null;
            }
            pendingScene = name;
            return pendingOp = new AsyncOperation();
        }

        static void LoadPendingScene()
        {
            if (pendingScene == null) return;
            var name = pendingScene;
            var op = pendingOp;
            pendingScene = null;
            foreach (var g in objects.ToArray())
                if (g.transform.parent == null && !g.keep) g.DestroyNow();
            SceneManager.active = new Scene { name = name };
            // Adds an EventSystem whenever no object has one, while in Unity a scene has one only
            // if it contains it.
            if (!objects.Any(g => g.components.Any(c => c is EventSystem))) new GameObject("EventSystem", typeof(EventSystem));
            foreach (var t in Scenes[name])
            {
                // A root's serialized values may come from Resources/Scenes/<scene>/<class>.json (a prefab).
                var path = $"Scenes/{name}/{t.Name}";
                var go = File.Exists(Path.Combine(ResourcesPath, path + ".json")) ? (GameObject)Object.Instantiate(Resources.Load<GameObject>(path)) : new GameObject();
                go.name = t.Name;
                if (!go.GetComponent(t)) go.AddComponent(t);
            }
            op.done = true;
        }
    }
}

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        public string name { get; internal set; }
    }

    public static class SceneManager
    {
        internal static Scene active;
        public static Scene GetActiveScene() => active;
        public static void LoadScene(string sceneName) => Engine.RequestScene(sceneName);
        public static AsyncOperation LoadSceneAsync(string sceneName) => Engine.RequestScene(sceneName);
    }
}
