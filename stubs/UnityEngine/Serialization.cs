// Stand-in for the Unity engine: serialized-field rules, blank placeholders, hierarchy cloning and field values from JSON.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Serialization
    {
        /// <summary>
        /// Blank filling stops three levels down, for nested plain objects and placeholder children
        /// alike. That is lower than the ten levels of nested serializable classes that Unity's
        /// serializer allows.
        /// </summary>
        const int MaxDepth = 3;
        static readonly Assembly Own = typeof(Object).Assembly;

        // Unity's rule: public or [SerializeField], not static/readonly/[NonSerialized]; the engine's own types keep all their state.
        internal static IEnumerable<FieldInfo> Fields(Type type)
        {
            for (var t = type; t != null && t != typeof(Object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (!f.IsInitOnly && !f.IsNotSerialized && !typeof(Delegate).IsAssignableFrom(f.FieldType)
                        && (f.IsPublic || f.IsDefined(typeof(SerializeField)) || t.Assembly == Own))
                        yield return f;
        }

        static bool IsPlainClass(Type t) => t.IsClass && t.IsSerializable && !typeof(Object).IsAssignableFrom(t)
            && t != typeof(string) && !(t.Namespace ?? "").StartsWith("System") && t.GetConstructor(Type.EmptyTypes) != null;
        static Type ListItem(Type t) => t.IsArray ? t.GetElementType() : t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>) ? t.GetGenericArguments()[0] : null;

        static IList NewList(Type t, IEnumerable items)
        {
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(ListItem(t)));
            foreach (var i in items) list.Add(i);
            if (!t.IsArray) return list;
            var a = Array.CreateInstance(ListItem(t), list.Count);
            list.CopyTo(a, 0);
            return a;
        }

        /// <summary>Gives null serialized fields of a game script what Unity's serializer would ("" strings, empty lists, new plain
        /// objects) and, on a component (go set), a blank for each UnityEngine.Object field: a child object or a blank asset.</summary>
        // Fields a prefab sets to null explicitly stay null (a prefab's reference to a scene object that the code sets later).
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<string>> nulls = new System.Runtime.CompilerServices.ConditionalWeakTable<object, HashSet<string>>();

        // A plain [Serializable] object's fields are filled in turn (its placeholders go on the component's object), a few levels deep.
        internal static void FillBlanks(object target, GameObject go, int level = 0)
        {
            if (target.GetType().Assembly == Own) return;
            foreach (var f in Fields(target.GetType()))
            {
                var t = f.FieldType;
                var v = f.GetValue(target);
                if (v == null && nulls.TryGetValue(target, out var n) && n.Contains(f.Name)) continue;
                if (IsPlainClass(t))
                {
                    if (v == null) f.SetValue(target, v = Activator.CreateInstance(t));
                    if (level < MaxDepth) FillBlanks(v, go, level + 1);
                }
                else if (v != null) continue;
                else if (t == typeof(string)) f.SetValue(target, "");
                else if (ListItem(t) != null) f.SetValue(target, NewList(t, new object[0]));
                else if (go == null || go.depth >= MaxDepth || t.IsAbstract || t.IsInterface || !typeof(Object).IsAssignableFrom(t) || f.IsDefined(typeof(HideInInspector))) continue;
                else if (t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t))
                {
                    var child = go.transform.Find(f.Name)?.gameObject;
                    if (child == null)
                    {
                        child = new GameObject(f.Name, go.asset) { blank = true, depth = go.depth + 1 };
                        child.transform.SetParent(go.transform, false);
                    }
                    f.SetValue(target, t == typeof(GameObject) ? child : child.GetComponent(t) ?? child.Add(t, true));
                }
                else f.SetValue(target, typeof(ScriptableObject).IsAssignableFrom(t) ? ScriptableObject.CreateInstance(t) : Blank(t, f.Name));
            }
        }

        internal static Object Blank(Type t, string name)
        {
            if (t == typeof(GameObject)) return new GameObject(name, true) { blank = true };
            var o = (Object)Activator.CreateInstance(t, true);
            o.name = name;
            return o;
        }

        // ---- Instantiate ----
        internal static Dictionary<Object, Object> CloneHierarchy(GameObject src, Transform parent)
        {
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = Copy(src, parent, map, pairs);
            root.name = src.name + "(Clone)";
            foreach (var (from, to) in pairs)
                foreach (var f in Fields(from.GetType()))
                    if (Clone(f.GetValue(from), map, 0, out var v)) f.SetValue(to, v);
            Engine.ActiveChanged(root, false);
            return map;
        }

        static GameObject Copy(GameObject s, Transform parent, Dictionary<Object, Object> map, List<(Component, Component)> pairs)
        {
            var d = new GameObject(s.name, false) { active = s.active, blank = s.blank, depth = s.depth, layer = s.layer, tag = s.tag };
            map[s] = d;
            d.transform._parent = parent;
            parent?.children.Add(d.transform);
            foreach (var c in s.components)
            {
                var n = c is Transform ? d.transform : (Component)Activator.CreateInstance(c.GetType(), true);
                if (n != d.transform) { n.gameObject = d; d.components.Add(n); }
                map[c] = n;
                pairs.Add((c, n));
            }
            foreach (var child in s.transform.children) Copy(child.gameObject, d.transform, map, pairs);
            return d;
        }

        static bool Clone(object v, Dictionary<Object, Object> map, int depth, out object r)
        {
            r = v;
            switch (v)
            {
                case null: case string: case ValueType: return true;
                case Object o: r = map.TryGetValue(o, out var m) ? m : o; return true;
                case UnityEventBase e:
                    var copy = (UnityEventBase)Activator.CreateInstance(v.GetType());
                    copy.persistent.AddRange(e.persistent.Select(c => (map.TryGetValue(c.target, out var to) ? (Component)to : c.target, c.method, c.arg)));
                    r = copy; return true;
            }
            var t = v.GetType();
            if (ListItem(t) != null)
            {
                var items = new List<object>();
                foreach (var i in (IEnumerable)v) { Clone(i, map, depth + 1, out var ci); items.Add(ci); }
                r = NewList(t, items);
                return true;
            }
            if (!IsPlainClass(t) || depth > 7) return false;
            r = Activator.CreateInstance(t);
            foreach (var f in Fields(t))
                if (Clone(f.GetValue(v), map, depth + 1, out var fv)) f.SetValue(r, fv);
            return true;
        }

        // ---- values from JSON (Resources) ----
        /// <summary>Sets the serialized fields named by the JSON object's keys; Object fields take Resources paths ("./a/b" = inside the prefab).</summary>
        internal static void Populate(object target, JObject json, GameObject root, string source)
        {
            var fields = Fields(target.GetType()).GroupBy(f => f.Name.StartsWith("<") ? f.Name.Substring(1, f.Name.IndexOf('>') - 1) : f.Name).ToDictionary(g => g.Key, g => g.First());
            foreach (var p in json.Properties())
            {
                if (!fields.TryGetValue(p.Name, out var f)) Debug.LogWarning($"{source}: {target.GetType().Name} has no serialized field '{p.Name}'");
                else if (p.Value.Type == JTokenType.Null) { f.SetValue(target, null); nulls.GetOrCreateValue(target).Add(f.Name); }
                else f.SetValue(target, FromJson(p.Value, f.FieldType, root, source));
            }
        }

        static object FromJson(JToken tok, Type t, GameObject root, string source)
        {
            if (tok.Type == JTokenType.Null) return null;
            if (typeof(Object).IsAssignableFrom(t))
            {
                var path = (string)tok;
                if (!path.StartsWith("./")) return Resources.Load(path, t);
                var found = root.transform.Find(path.Substring(2))?.gameObject ?? (path == "./" ? root : null);
                if (found == null) Debug.LogWarning($"{source}: no object at '{path}'");
                return found == null || t == typeof(GameObject) ? found : found.GetComponent(t);
            }
            if (ListItem(t) is Type item && tok is JArray a) return NewList(t, a.Select(x => FromJson(x, item, root, source)));
            if (typeof(UnityEventBase).IsAssignableFrom(t) && tok is JArray calls)
            {
                var e = (UnityEventBase)Activator.CreateInstance(t);
                foreach (JObject c in calls)
                {
                    var go = (GameObject)FromJson(c["target"], typeof(GameObject), root, source);
                    var m = (string)c["method"];
                    var target = go?.components.FirstOrDefault(x => Engine.FindMethod(x.GetType(), m, c["arg"] != null || t.IsGenericType || t.BaseType.IsGenericType) != null);
                    var p = target == null ? null : Engine.FindMethod(target.GetType(), m, true).GetParameters();
                    if (target == null) Debug.LogWarning($"{source}: no method '{m}' at '{c["target"]}'");
                    else e.persistent.Add((target, m, c["arg"] == null || p.Length == 0 ? null : c["arg"].ToObject(p[0].ParameterType)));
                }
                return e;
            }
            if (IsPlainClass(t) && tok is JObject o)
            {
                var v = Activator.CreateInstance(t);
                Populate(v, o, root, source);
                return v;
            }
            return tok.ToObject(t);
        }

        // ---- class lookup by name (game classes live in assembly Game) ----
        static readonly Dictionary<(string, Type), Type> types = new Dictionary<(string, Type), Type>();
        static int assemblies;
        internal static Type FindType(string name, Type baseType)
        {
            var loaded = AppDomain.CurrentDomain.GetAssemblies();
            if (loaded.Length != assemblies) { types.Clear(); assemblies = loaded.Length; }
            if (types.TryGetValue((name, baseType), out var t)) return t;
            t = loaded.Where(a => a == Own || a.GetReferencedAssemblies().Any(r => r.Name == Own.GetName().Name)).OrderBy(a => a.GetName().Name == "Game" ? 0 : 1)
                .SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException e) { return e.Types.Where(x => x != null); } })
                .FirstOrDefault(x => (x.Name == name || x.FullName == name) && !x.IsAbstract && !x.IsGenericTypeDefinition && baseType.IsAssignableFrom(x));
            return types[(name, baseType)] = t;
        }
    }
}
