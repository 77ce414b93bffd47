// Stand-in for the Unity engine: built-in components that only keep state (renderers, camera, animator, particles, audio, canvas).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material m_Material;
        [NonSerialized] bool instanced;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get => m_Material; set { m_Material = value; instanced = false; } }
        public Material material
        {
            get
            {
                if (!instanced) { m_Material = new Material(m_Material); instanced = true; }
                return m_Material;
            }
            set => sharedMaterial = value;
        }
        /// <summary>
        /// Always a zero-size box at the transform's position, while Unity's bounds enclose the
        /// rendered mesh in world space.
        /// </summary>
        public Bounds bounds => new Bounds(transform.position, Vector3.zero);
    }
    public class MeshRenderer : Renderer { }
    public class TrailRenderer : Renderer { }

    public class MeshFilter : Component
    {
        Mesh m_Mesh;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        /// <summary>
        /// Returns the shared mesh itself and creates one only when none is set, whereas Unity's
        /// getter gives the filter its own copy of the shared mesh.
        /// </summary>
        public Mesh mesh { get => m_Mesh ??= new Mesh(); set => m_Mesh = value; }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }
    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
    }
    public class PolygonCollider2D : Component
    {
        public Vector2[] points { get; set; } = new Vector2[0];
    }
    public class Rigidbody : Component
    {
        public Vector3 velocity { get; set; }
    }

    public enum RenderingPath { UsePlayerSettings = -1, VertexLit = 0, Forward = 1, DeferredLighting = 2, DeferredShading = 3 }

    // The screen and the world share coordinates: a screen point is a world point with the same x and y.
    public class Camera : Behaviour
    {
        /// <summary>
        /// Falls back to any enabled camera and creates a tagged one when none exists, whereas
        /// Unity gives only an enabled camera tagged MainCamera, or null.
        /// </summary>
        public static Camera main
        {
            get
            {
                var cams = Engine.objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Camera>()).Where(c => c.enabled).ToList();
                var cam = cams.FirstOrDefault(c => c.gameObject.tag == "MainCamera") ?? cams.FirstOrDefault();
                if (cam != null) return cam;
                var go = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
                return go.GetComponent<Camera>();
            }
        }
        public RenderingPath renderingPath { get; set; } = RenderingPath.UsePlayerSettings;
        public float nearClipPlane { get; set; } = 0.3f;
        public float aspect => (float)Screen.width / Screen.height;
        public Vector3 WorldToScreenPoint(Vector3 p) => p;
        public Vector3 ScreenToWorldPoint(Vector3 p) => p;
        public Vector3 WorldToViewportPoint(Vector3 p) => new Vector3(p.x / Screen.width, p.y / Screen.height, p.z);
        public Vector3 ViewportToWorldPoint(Vector3 v) => new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        public Ray ScreenPointToRay(Vector3 p) => new Ray(new Vector3(p.x, p.y, transform.position.z), transform.forward);
        public Ray ViewportPointToRay(Vector3 v) => ScreenPointToRay(ViewportToWorldPoint(v));
        public void Render() { }
    }

    // An event a clip calls: functionName is sent to the object's scripts `time` seconds after the animator
    // enters `state` (Play/CrossFade/SetTrigger name; "" = what plays when the animator is enabled).
    [Serializable]
    public class AnimationEvent
    {
        public string state = "", functionName, stringParameter;
        public float time;
    }

    public class Animator : Behaviour
    {
        public AnimationEvent[] events = new AnimationEvent[0];
        [NonSerialized] readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        [NonSerialized] string state = "";
        [NonSerialized] float clock;
        [NonSerialized] int lastFrame = -10;

        void Enter(string s) { state = s; clock = 0; lastFrame = Time.frameCount; }
        public void Play(string stateName) => Enter(stateName);
        public void Play(string stateName, int layer, float normalizedTime) => Enter(stateName);
        public void CrossFade(string stateName, float transitionDuration, int layer = -1, float normalizedTime = 0) => Enter(stateName);
        /// <summary>
        /// Enters a state named after the trigger at once, while Unity sets a trigger parameter
        /// that the controller's transitions consume.
        /// </summary>
        public void SetTrigger(string name) => Enter(name);
        public void SetBool(string name, bool value) => parameters[name] = value;

        internal void Advance()
        {
            if (lastFrame < Time.frameCount - 1) Enter("");
            lastFrame = Time.frameCount;
            float from = clock;
            clock += Time.deltaTime;
            foreach (var e in events)
                if (e.state == state && e.time >= from && e.time < clock)
                    foreach (var mb in gameObject.components.OfType<MonoBehaviour>().ToArray())
                        if (Engine.FindMethod(mb.GetType(), e.functionName, true) != null) Engine.SendMessage(mb, e.functionName, e.stringParameter);
        }
    }

    public class ParticleSystem : Component
    {
        public struct Particle
        {
            public Vector3 position { get; set; }
            public float lifetime { get; set; }
            public Color32 color { get; set; }
        }
        [NonSerialized] Particle[] particles = new Particle[0];
        [NonSerialized] bool playing;
        public Color startColor { get; set; } = Color.white;
        public bool enableEmission { get; set; } = true;
        public bool isPlaying => playing;
        public int particleCount => particles.Length;
        public void Play() => playing = true;
        public void Play(bool withChildren) => playing = true;
        public void Stop() => playing = false;
        /// <summary>
        /// Adds no particles, unlike Unity's Emit.
        /// </summary>
        public void Emit(int count) { }
        public void SetParticles(Particle[] ps, int size) => particles = ps.Take(size).ToArray();
        public int GetParticles(Particle[] ps)
        {
            int n = Math.Min(ps.Length, particles.Length);
            Array.Copy(particles, ps, n);
            return n;
        }
    }

    public class AudioSource : Behaviour
    {
        [NonSerialized] float started = float.NaN;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1;
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public bool isPlaying => !float.IsNaN(started) && (loop || Time.time < started + (clip?.length ?? 0));
        public void Play() => started = Time.time;
        public void PlayDelayed(float delay) => started = Time.time + delay;
        public void Stop() => started = float.NaN;
    }

    public class Canvas : Behaviour
    {
        public int sortingOrder { get; set; }
        public bool overrideSorting { get; set; }
        public bool overridePixelPerfect { get; set; }
        public Camera worldCamera { get; set; }
        public Rect pixelRect => new Rect(0, 0, Screen.width, Screen.height);
    }

    public class CanvasGroup : Component
    {
        public float alpha { get; set; } = 1;
        public bool interactable { get; set; } = true;
        public bool blocksRaycasts { get; set; } = true;
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> values = new Dictionary<string, float>();
        /// <summary>
        /// Accepts any name and always returns true, while Unity returns false when the mixer
        /// exposes no parameter of that name.
        /// </summary>
        public bool SetFloat(string name, float value) { values[name] = value; return true; }
        public bool GetFloat(string name, out float value) => values.TryGetValue(name, out value);
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface IUserProfile
    {
        string userName { get; }
        string id { get; }
        Texture2D image { get; }
    }
    public interface ILocalUser : IUserProfile
    {
        IUserProfile[] friends { get; }
    }
}

namespace UnityEngine.Assertions
{
    public static class Assert
    {
        public static void IsTrue(bool condition, string message = null) { if (!condition) Debug.LogError("Assertion failed: " + message); }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }
}
