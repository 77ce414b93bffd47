// Stand-in for the Unity engine: Time, Debug, Application, Screen, Input, PlayerPrefs and other runtime services.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        /// <summary>
        /// Equals unscaledTime here, so it stays fixed within a frame, unlike Unity, where it reads
        /// the real clock at each call.
        /// </summary>
        public static float realtimeSinceStartup => unscaledTime;
        public static float timeScale { get; set; } = 1;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static int frameCount { get; internal set; }
        internal static void Reset() { time = deltaTime = unscaledTime = unscaledDeltaTime = 0; timeScale = 1; frameCount = 0; }
    }

    public static class Debug
    {
        // The console's own writers lock Console.Out (the game sets it to a writer that calls Debug.Log), so lock that one object.
        static void Write(string line) { lock (Console.Out) Engine.Out.WriteLine(line); }
        public static void Log(object message) => Write(message?.ToString() ?? "Null");
        public static void Log(object message, Object context) => Log(message);
        public static void LogFormat(string format, params object[] args) => Log(string.Format(format, args));
        public static void LogWarning(object message) => Write("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Write("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Write("Exception: " + exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
    }

    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, Android = 11, LinuxPlayer = 13 }

    public static class Application
    {
        public static string persistentDataPath { get { Directory.CreateDirectory(Engine.PersistentDataPath); return Engine.PersistentDataPath; } }
        /// <summary>
        /// This never gives Android. Any system that is neither Windows nor macOS reports
        /// LinuxPlayer.
        /// </summary>
        public static RuntimePlatform platform => OperatingSystem.IsWindows() ? RuntimePlatform.WindowsPlayer : OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
        public static bool isPlaying => true;
        public static int targetFrameRate { get; set; } = -1;
        public static bool CanStreamedLevelBeLoaded(string levelName) => levelName != null && Engine.Scenes.ContainsKey(levelName);
        /// <summary>
        /// Here it only logs and sets Engine.QuitRequested, whereas in a Unity player it closes the
        /// application.
        /// </summary>
        public static void Quit() { Debug.Log("Application.Quit"); Engine.QuitRequested = true; }
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static Resolution currentResolution => new Resolution { width = width, height = height };
        public static int sleepTimeout { get; set; }
    }

    public static class SystemInfo
    {
        public static bool supportsGyroscope => false;
    }

    public enum KeyCode { None = 0, Return = 13, Escape = 27, Space = 32, Mouse0 = 323 }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
    public struct Touch
    {
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
    }

    public class Gyroscope
    {
        public bool enabled { get; set; }
        public Vector3 rotationRateUnbiased => Vector3.zero;
    }

    public static class Input
    {
        static HashSet<KeyCode> pending = new HashSet<KeyCode>(), down = new HashSet<KeyCode>();
        internal static void Press(KeyCode k) => pending.Add(k);
        internal static void NextFrame() { down = pending; pending = new HashSet<KeyCode>(); }
        internal static void Reset() { pending.Clear(); down.Clear(); }

        public static bool GetKeyDown(KeyCode key) => down.Contains(key);
        /// <summary>
        /// This is the same test as GetKeyDown, so a key counts as held only on the frame after
        /// Press. Unity's GetKey stays true for as long as the key is held.
        /// </summary>
        public static bool GetKey(KeyCode key) => down.Contains(key);
        public static bool GetMouseButtonDown(int button) => down.Contains(KeyCode.Mouse0 + button);
        public static Vector3 mousePosition => Engine.pointer;
        public static Touch[] touches => new Touch[0];
        public static int touchCount => 0;
        public static Touch GetTouch(int index) => touches[index];
        public static bool touchSupported => false;
        public static bool multiTouchEnabled { get; set; }
        public static Gyroscope gyro { get; } = new Gyroscope();
    }

    // Kept as one JSON file in Application.persistentDataPath, written on every change.
    public static class PlayerPrefs
    {
        internal static Dictionary<string, object> prefs;
        static string File => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
        static Dictionary<string, object> P => prefs ??= System.IO.File.Exists(File)
            ? JsonConvert.DeserializeObject<Dictionary<string, object>>(System.IO.File.ReadAllText(File)) : new Dictionary<string, object>();
        static void Set(string key, object value) { P[key] = value; Save(); }

        public static bool HasKey(string key) => P.ContainsKey(key);
        public static void SetString(string key, string value) => Set(key, value);
        public static void SetInt(string key, int value) => Set(key, (long)value);
        public static void SetFloat(string key, float value) => Set(key, (double)value);
        public static string GetString(string key, string defaultValue = "") => P.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static int GetInt(string key, int defaultValue = 0) => P.TryGetValue(key, out var v) && v is long l ? (int)l : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0) => P.TryGetValue(key, out var v) && v is double d ? (float)d : defaultValue;
        public static void DeleteKey(string key) { P.Remove(key); Save(); }
        public static void DeleteAll() { P.Clear(); Save(); }
        public static void Save() => System.IO.File.WriteAllText(File, JsonConvert.SerializeObject(P));
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
        public static int NameToLayer(string layerName)
        {
            // An unknown name is appended and gets a new index (the first such name gets 8). Unity
            // returns -1 for a layer name that is not defined.
            if (!names.Contains(layerName)) names.Add(layerName);
            return names.IndexOf(layerName);
        }
    }

    public static class Caching
    {
        public static bool CleanCache() => true;
    }

    public static class Gizmos
    {
        public static void DrawWireSphere(Vector3 center, float radius) { }
    }

    /// <summary>Marks the replacement of a Java plug-in class: a static CallStatic(string method, object[] args) answers for it.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class JavaClassAttribute : Attribute { public readonly string Name; public JavaClassAttribute(string name) { Name = name; } }

    public class AndroidJavaObject : IDisposable
    {
        static Dictionary<string, MethodInfo> plugins;
        readonly string className;
        /// <summary>
        /// The arguments are ignored and no Java object is made. Only the class name is kept, for
        /// CallStatic.
        /// </summary>
        public AndroidJavaObject(string className, params object[] args) { this.className = className; }
        public void CallStatic(string methodName, params object[] args) => CallStatic<object>(methodName, args);
        public T CallStatic<T>(string methodName, params object[] args)
        {
            plugins ??= AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); } })
                .Where(t => t.GetCustomAttribute<JavaClassAttribute>() != null)
                .ToDictionary(t => t.GetCustomAttribute<JavaClassAttribute>().Name, t => t.GetMethod("CallStatic", BindingFlags.Public | BindingFlags.Static));
            // Answers from the CallStatic method of a type whose JavaClassAttribute name matches.
            // An unknown class, or a result that is not a T, gives default, where Unity calls the
            // Java method.
            return plugins.TryGetValue(className, out var m) && m.Invoke(null, new object[] { methodName, args }) is T r ? r : default;
        }
        /// <summary>
        /// Always default here, where Unity reads the Java field.
        /// </summary>
        public T GetStatic<T>(string fieldName) => default;
        public void Dispose() { }
    }
    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
