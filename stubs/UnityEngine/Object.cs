// Stand-in for the Unity engine: Object (fake null, destroy, instantiate, find), ScriptableObject, assets and attributes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Object
    {
        static int nextId;
        [NonSerialized] internal int id = ++nextId;
        [NonSerialized] internal bool destroyed;
        [NonSerialized] string _name = "";

        public virtual string name { get => _name; set => _name = value; }
        public int GetInstanceID() => id;
        public override string ToString() => $"{name} ({GetType().FullName})";

        static bool Alive(Object o) => o is not null && !o.destroyed;
        public static bool operator ==(Object a, Object b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object a, Object b) => !(a == b);
        public static implicit operator bool(Object o) => Alive(o);
        public override bool Equals(object o) => o is Object x ? ReferenceEquals(this, x) : o == null && destroyed;
        public override int GetHashCode() => id;

        public static void Destroy(Object obj) => Destroy(obj, 0);
        public static void Destroy(Object obj, float t)
        {
            if (Alive(obj)) Engine.pendingDestroys.Add((obj, Time.time + t));
        }
        public static void DestroyImmediate(Object obj) { if (Alive(obj)) obj.DestroyNow(); }
        internal virtual void DestroyNow() => destroyed = true;

        public static void DontDestroyOnLoad(Object obj)
        {
            var go = obj as GameObject ?? (obj as Component)?.gameObject;
            if (go != null) go.transform.root.gameObject.keep = true;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Instantiate((Object)original);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Instantiate((Object)original, parent);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            var copy = Instantiate(original);
            var t = (copy as GameObject)?.transform ?? (copy as Component)?.transform;
            if (t != null) { t.position = position; t.rotation = rotation; }
            return copy;
        }
        public static Object Instantiate(Object original) => Instantiate(original, (Transform)null);
        public static Object Instantiate(Object original, Transform parent)
        {
            var go = original as GameObject ?? (original as Component)?.gameObject;
            if (go == null)
            {
                var o = (Object)original.MemberwiseClone();
                o.id = ++nextId;
                o.name = original.name + "(Clone)";
                return o;
            }
            var map = Serialization.CloneHierarchy(go, parent);
            return map[original];
        }

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T));
        public static Object FindObjectOfType(Type type) => FindObjectsOfType(type).FirstOrDefault();
        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type)
        {
            var found = new List<Object>();
            foreach (var go in Engine.objects.ToArray())
                if (go.activeInHierarchy)
                {
                    if (type.IsInstanceOfType(go)) found.Add(go);
                    foreach (var c in go.components)
                        if (type.IsInstanceOfType(c)) found.Add(c);
                }
            return found.ToArray();
        }
    }

    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            // Only OnEnable is sent in this stub; Unity also calls Awake on a newly created
            // ScriptableObject.
            Engine.SendMessage(so, "OnEnable");
            return so;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset() { }
        public TextAsset(string text) { this.text = text; }
        public string text { get; internal set; } = "";
        public byte[] bytes { get; internal set; } = new byte[0];
    }

    public class Texture : Object
    {
        public int width { get; set; } = 2;
        public int height { get; set; } = 2;
    }
    public class Texture2D : Texture
    {
        /// <summary>
        /// Any non-null data gives true and the size stays as it was in this stub, unlike Unity,
        /// which decodes PNG or JPG data, resizes the texture and gives false for data it cannot
        /// decode.
        /// </summary>
        public bool LoadImage(byte[] data) => data != null;
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; internal set; } = new Texture2D();
        public Rect rect => new Rect(0, 0, texture.width, texture.height);
    }

    public class Shader : Object { }

    public class Material : Object
    {
        readonly Dictionary<string, object> props = new Dictionary<string, object>();
        public Material() { }
        public Material(Material source) { if (source != null) { props = new Dictionary<string, object>(source.props); name = source.name; } }
        /// <summary>
        /// The shader is ignored in this stub, unlike Unity, which builds the material from it.
        /// </summary>
        public Material(Shader shader) { }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        T Get<T>(string n, T def) => props.TryGetValue(n, out var v) && v is T t ? t : def;
        public bool HasProperty(string n) => props.ContainsKey(n);
        public void SetFloat(string n, float v) => props[n] = v;
        public float GetFloat(string n) => Get(n, 0f);
        public void SetColor(string n, Color v) => props[n] = v;
        public Color GetColor(string n) => Get(n, Color.white);
        public void SetTexture(string n, Texture v) => props[n] = v;
        public Texture GetTexture(string n) => Get<Texture>(n, null);
        public void SetTextureOffset(string n, Vector2 v) => props[n + "_ST"] = v;
        public Vector2 GetTextureOffset(string n) => Get(n + "_ST", Vector2.zero);
    }

    public enum ProceduralPropertyType { Boolean, Float, Vector2, Vector3, Vector4, Color3, Color4, Enum, Texture }
    public class ProceduralPropertyDescription
    {
        public string name;
        public ProceduralPropertyType type;
    }
    public class ProceduralMaterial : Material
    {
        /// <summary>
        /// These members report no properties, are never processing and rebuild nothing in this
        /// stub, unlike Unity, which reads and regenerates the substance's properties.
        /// </summary>
        public bool isProcessing => false;
        public ProceduralPropertyDescription[] GetProceduralPropertyDescriptions() => new ProceduralPropertyDescription[0];
        public Color GetProceduralColor(string n) => GetColor(n);
        public float GetProceduralFloat(string n) => GetFloat(n);
        public void RebuildTextures() { }
    }

    public class Mesh : Object
    {
        public Vector3[] vertices { get; set; } = new Vector3[0];
        public Color[] colors { get; set; } = new Color[0];
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int vertexCount => vertices.Length;
        /// <summary>
        /// Bounds stay empty whatever the vertices in this stub, unlike Unity, where setting
        /// vertices recalculates them.
        /// </summary>
        public Bounds bounds => new Bounds();
    }

    public class AudioClip : Object
    {
        /// <summary>
        /// Always 0 in this stub; Unity gives the clip's duration in seconds.
        /// </summary>
        public float length => 0;
    }

    // A downloaded bundle holds blanks: its main asset is a blank texture and any named asset a blank of the asked type.
    public class AssetBundle : Object
    {
        Object main;
        public Object mainAsset => main ??= new Texture2D { name = name };
        public T LoadAsset<T>(string name) where T : Object => typeof(T).IsAbstract ? null : (T)Serialization.Blank(typeof(T), name);
        /// <summary>
        /// Unload does nothing in this stub; Unity frees the bundle's data.
        /// </summary>
        public void Unload(bool unloadAllLoadedObjects) { }
        /// <summary>
        /// The bytes are ignored and the request is already done in this stub, unlike Unity, which
        /// parses the bundle asynchronously.
        /// </summary>
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => new AssetBundleCreateRequest { assetBundle = new AssetBundle() };
    }

    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys = new Keyframe[0];
        /// <summary>
        /// Values are interpolated linearly between keys in this stub, unlike Unity, which uses
        /// each key's tangents.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys.Length == 0) return 0;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, Mathf.InverseLerp(keys[i - 1].time, keys[i].time, time));
            return keys[keys.Length - 1].value;
        }
    }
    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    [AttributeUsage(AttributeTargets.Field)] public class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    public class ExecuteInEditMode : Attribute { }
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public Type m_Type0;
        public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
    }
}
