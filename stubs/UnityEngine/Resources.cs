// Stand-in for the Unity engine: Resources, reading assets from JSON/text files under Engine.ResourcesPath.
//
// Resources.Load("X/Y") reads <ResourcesPath>/X/Y.json (or .txt, which is always a TextAsset).
// - Asked for a TextAsset: the file's text and bytes (null when there is no file).
// - Asked for a ScriptableObject type: a new instance whose serialized fields take the JSON object's keys.
// - Asked for a GameObject, a component type or nothing: a prefab, described as
//     {"name": "Y", "active": true, "tag": "Untagged", "components": [{"type": "ClassName", "fields": {"Field": value}}], "children": [ <same shape> ]}
//   every key optional; "name" defaults to the file name, "type" is a class name (game or engine) and "fields" set its
//   serialized fields. A value for a field of a UnityEngine.Object type is a Resources path, or "./a/b" for an object
//   inside this prefab ("./" is its root); lists and arrays take JSON arrays of such values; other values go through Newtonsoft.
//   A UnityEvent field (a Button's "onClick") takes its persistent calls: [{"target": "./a", "method": "OnX", "arg": optional}], the method
//   found on a component of that object; without "arg" the event's own argument (if any) is passed.
//   A field left out gets a blank placeholder (a child named after the field is used for it when there is one); one set to null stays null.
// Without a file: a blank of the asked type; a GameObject blank named N carries the MonoBehaviour class named N if one exists.
// Untyped loads of a missing "Textures/..." path give a blank Texture2D. Loaded objects are assets: they get no messages and
// are not found by Find*; Instantiate makes the scene copies.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        internal static readonly Dictionary<(string, Type), Object> cache = new Dictionary<(string, Type), Object>();

        public static Object Load(string path) => Load(path, typeof(Object));
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path, Type type)
        {
            // A component is looked up on the prefab; an untyped load is a prefab (or a texture under Textures/).
            if (typeof(Component).IsAssignableFrom(type)) return (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(type);
            if (type == typeof(Object)) type = !path.StartsWith("Textures/") || File.Exists(Path.Combine(Engine.ResourcesPath, path + ".json")) ? typeof(GameObject) : typeof(Texture2D);
            if (!cache.TryGetValue((path, type), out var o) || !o) cache[(path, type)] = o = Read(path, type);
            return o;
        }

        public static AsyncOperation UnloadUnusedAssets() => new AsyncOperation { done = true };

        static Object Read(string path, Type type)
        {
            string name = Path.GetFileName(path), file = Path.Combine(Engine.ResourcesPath, path);
            string text = File.Exists(file + ".json") ? File.ReadAllText(file + ".json") : null;
            if (text == null && File.Exists(file + ".txt")) return new TextAsset(File.ReadAllText(file + ".txt")) { name = name, bytes = File.ReadAllBytes(file + ".txt") };
            if (type == typeof(TextAsset)) return text == null ? null : new TextAsset(text) { name = name, bytes = File.ReadAllBytes(file + ".json") };
            if (typeof(ScriptableObject).IsAssignableFrom(type))
            {
                if (type.IsAbstract) return null;
                var so = (ScriptableObject)Activator.CreateInstance(type, true);
                so.name = name;
                if (text != null) Serialization.Populate(so, JObject.Parse(text), null, path);
                Serialization.FillBlanks(so, null);
                Engine.SendMessage(so, "OnEnable");
                return so;
            }
            if (type != typeof(GameObject)) return type.IsAbstract ? null : Serialization.Blank(type, name);
            if (text != null) return Prefab(JObject.Parse(text), name, path);
            var go = new GameObject(name, true) { blank = true };
            if (Serialization.FindType(name, typeof(MonoBehaviour)) is Type t) go.AddComponent(t);
            return go;
        }

        static GameObject Prefab(JObject json, string name, string source)
        {
            var filled = new List<(Component, JObject)>();
            var root = Build(json, name, null, source, filled);
            foreach (var (c, fields) in filled) if (fields != null) Serialization.Populate(c, fields, root, source);
            foreach (var c in root.GetComponentsInChildren<Component>(true)) Serialization.FillBlanks(c, c.gameObject);
            return root;
        }

        static GameObject Build(JObject json, string name, GameObject parent, string source, List<(Component, JObject)> filled)
        {
            var go = new GameObject((string)json["name"] ?? name, true) { active = (bool?)json["active"] ?? true, tag = (string)json["tag"] ?? "Untagged" };
            go.transform.SetParent(parent?.transform, false);
            foreach (JObject c in json["components"] ?? new JArray())
            {
                var t = Serialization.FindType((string)c["type"], typeof(Component));
                if (t == null) Debug.LogWarning($"{source}: no component class '{c["type"]}'");
                else filled.Add((go.GetComponent(t) ?? go.Add(t, false), c["fields"] as JObject));
            }
            foreach (JObject child in json["children"] ?? new JArray()) Build(child, "GameObject", go, source, filled);
            return go;
        }
    }
}
