// Stand-in for the Unity engine: GameObject, Component, Behaviour and component lookup.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        [NonSerialized] internal readonly List<Component> components = new List<Component>();
        [NonSerialized] internal bool asset, blank, keep, active = true;
        [NonSerialized] internal int depth; // placeholder depth
        public int layer { get; set; }
        public string tag { get; set; } = "Untagged";

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, false) { }
        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (var t in components) AddComponent(t);
        }
        internal GameObject(string name, bool asset)
        {
            this.name = name;
            this.asset = asset;
            var t = new RectTransform();
            t.gameObject = this;
            components.Add(t);
            if (!asset) Engine.objects.Add(this);
        }

        public GameObject gameObject => this;
        public Transform transform => (Transform)components[0];
        public bool activeSelf => active;
        public bool activeInHierarchy => active && (transform.parent is not Transform p || p.gameObject.activeInHierarchy);
        public void SetActive(bool value)
        {
            if (active == value || destroyed) return;
            bool was = activeInHierarchy;
            active = value;
            Engine.ActiveChanged(this, was);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
        public Component AddComponent(Type type) => Add(type, true);

        internal Component Add(Type type, bool fill)
        {
            if (typeof(Transform).IsAssignableFrom(type)) return transform;
            // Only the first required type (m_Type0) is added here, unlike Unity, whose
            // RequireComponent can name up to three types and adds each missing one.
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
                if (r.m_Type0 != null && !r.m_Type0.IsAbstract && Find(r.m_Type0) == null) Add(r.m_Type0, fill);
            var c = (Component)Activator.CreateInstance(type, true);
            c.gameObject = this;
            components.Add(c);
            if (fill) Serialization.FillBlanks(c, this);
            if (!asset && activeInHierarchy && c is MonoBehaviour mb) Engine.Activate(mb);
            return c;
        }

        Component Find(Type t) => components.FirstOrDefault(c => t.IsInstanceOfType(c));
        // A blank placeholder grows the concrete component it is asked for.
        internal Component FindOrGrow(Type t) => Find(t) ?? (blank && !t.IsAbstract && !t.IsInterface && typeof(Component).IsAssignableFrom(t) ? Add(t, true) : null);

        public T GetComponent<T>() => (T)(object)FindOrGrow(typeof(T));
        public Component GetComponent(Type type) => FindOrGrow(type);

        internal IEnumerable<GameObject> Tree(bool includeInactive)
        {
            if (!includeInactive && !activeInHierarchy) yield break;
            yield return this;
            foreach (var child in transform.children.ToArray())
                foreach (var g in child.gameObject.Tree(includeInactive)) yield return g;
        }

        public T GetComponentInChildren<T>(bool includeInactive = false) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);
        public Component GetComponentInChildren(Type t, bool includeInactive = false) =>
            Tree(includeInactive).SelectMany(g => g.components).FirstOrDefault(t.IsInstanceOfType) ?? (blank ? FindOrGrow(t) : null);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => Tree(includeInactive).SelectMany(g => g.components).OfType<T>().ToArray();
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) =>
            Tree(includeInactive).SelectMany(g => g.components).Where(t.IsInstanceOfType).ToArray();
        public T GetComponentInParent<T>(bool includeInactive = false) => (T)(object)GetComponentInParent(typeof(T), includeInactive);
        public Component GetComponentInParent(Type t, bool includeInactive = false)
        {
            for (var x = transform; x != null; x = x.parent)
                if ((includeInactive || x.gameObject.activeInHierarchy) && x.gameObject.Find(t) is Component c) return c;
            return null;
        }

        internal override void DestroyNow()
        {
            if (destroyed) return;
            var tree = Tree(true).ToList();
            foreach (var g in tree)
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray()) Engine.Deactivate(mb);
            foreach (var g in tree)
                foreach (var mb in g.components.OfType<MonoBehaviour>().ToArray())
                    if (mb.awoken && !g.asset) Engine.SendMessage(mb, "OnDestroy");
            transform.parent?.children.Remove(transform);
            foreach (var g in tree)
            {
                g.destroyed = true;
                foreach (var c in g.components) c.destroyed = true;
                if (!g.asset) Engine.objects.Remove(g);
            }
        }

        /// <summary>Calls the named method on every script of this object that has it.</summary>
        public void SendMessage(string methodName, object value = null)
        {
            // If no script has the method, nothing happens. Unity's default
            // SendMessageOptions.RequireReceiver logs an error when nothing receives the message.
            foreach (var mb in components.OfType<MonoBehaviour>().ToArray())
                if (Engine.FindMethod(mb.GetType(), methodName, true) != null) Engine.SendMessage(mb, methodName, value);
        }

        public static GameObject Find(string name)
        {
            var parts = name.TrimStart('/').Split('/');
            foreach (var g in Engine.objects)
                if (g.name == parts[0] && g.activeInHierarchy && (parts.Length == 1 || g.transform.parent == null))
                {
                    var t = parts.Length == 1 ? g.transform : g.transform.Find(string.Join("/", parts.Skip(1)));
                    if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
                }
            return null;
        }
        /// <summary>
        /// A tag that is not defined gives null in this stub, unlike Unity, which throws a
        /// UnityException for an undefined tag.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => Engine.objects.FirstOrDefault(g => g.tag == tag && g.activeInHierarchy);
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException(string message) : base(message) { }
    }

    public class Component : Object
    {
        [NonSerialized] internal GameObject _gameObject;
        public GameObject gameObject { get => _gameObject; internal set => _gameObject = value; }
        // As in Unity, a destroyed component's transform can't be reached (a tween on it dies at its next step).
        public Transform transform => destroyed ? throw new MissingReferenceException($"The object of type '{GetType().Name}' has been destroyed but you are still trying to access it.") : gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();
        public Component GetComponent(Type type) => gameObject.GetComponent(type);
        public void SendMessage(string methodName, object value = null) => gameObject.SendMessage(methodName, value);
        public T GetComponentInChildren<T>(bool includeInactive = false) => gameObject.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => gameObject.GetComponentsInChildren<T>(includeInactive);
        public Component[] GetComponentsInChildren(Type t, bool includeInactive = false) => gameObject.GetComponentsInChildren(t, includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => gameObject.GetComponentInParent<T>(includeInactive);

        internal override void DestroyNow()
        {
            if (destroyed || this is Transform) return;
            if (this is MonoBehaviour mb)
            {
                Engine.Deactivate(mb);
                if (mb.awoken && !gameObject.asset) Engine.SendMessage(mb, "OnDestroy");
            }
            gameObject.components.Remove(this);
            destroyed = true;
        }
    }

    public class Behaviour : Component
    {
        bool m_Enabled = true;
        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value) return;
                m_Enabled = value;
                if (this is MonoBehaviour mb && mb.awoken && !destroyed) { if (value) Engine.Activate(mb); else Engine.Deactivate(mb, false); }
            }
        }
        public bool isActiveAndEnabled => enabled && gameObject.activeInHierarchy;
    }
}
