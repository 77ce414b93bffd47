// Stand-in for the Unity engine: the host's view of the UI (the screen as text) and its simulated input.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    public static partial class Engine
    {
        public static bool QuitRequested;
        internal static Vector3 pointer;
        internal static GameObject pointerTarget;

        static IEnumerable<GameObject> Roots() => objects.Where(g => g.transform.parent == null && g.activeInHierarchy).ToList();

        /// <summary>One line per active object that shows text or takes input, indented under the shown objects above it.</summary>
        public static string Screen()
        {
            var sb = new StringBuilder();
            foreach (var root in Roots()) Describe(root, 0, sb);
            return sb.ToString();
        }

        static void Describe(GameObject go, int indent, StringBuilder sb)
        {
            if (!go.activeInHierarchy || OffScreen(go)) return;
            var parts = new List<string>();
            foreach (var c in go.components)
            {
                if (c is Behaviour b && !b.enabled) continue;
                var off = c is Selectable s && !s.IsInteractable() ? " (disabled)" : "";
                if (c is Button) parts.Add("[button]" + off);
                else if (c is Toggle t) parts.Add($"[toggle {(t.isOn ? "on" : "off")}]" + off);
                else if (c is Slider sl) parts.Add($"[slider {sl.value}]" + off);
                else if (c is InputField f) parts.Add($"[input \"{f.text}\"]" + off);
                else if (TextOf(c) is string text && text != "") parts.Add($"\"{text.Replace("\n", "\\n")}\"");
            }
            if (parts.Count > 0) sb.Append(' ', indent * 2).Append(go.name).Append(' ').AppendLine(string.Join(" ", parts));
            foreach (var child in go.transform.children.ToArray()) Describe(child.gameObject, parts.Count > 0 ? indent + 1 : indent, sb);
        }

        // An object whose rect lies wholly outside the screen (centred on the origin) is not seen, nor is anything under it.
        static bool OffScreen(GameObject go)
        {
            var t = (RectTransform)go.transform;
            Vector2 min = t.position + Vector3.Scale(t.lossyScale, t.rect.position), max = t.position + Vector3.Scale(t.lossyScale, t.rect.position + t.rect.size);
            return min.x > UnityEngine.Screen.width / 2f || max.x < -UnityEngine.Screen.width / 2f || min.y > UnityEngine.Screen.height / 2f || max.y < -UnityEngine.Screen.height / 2f;
        }

        static readonly Dictionary<Type, PropertyInfo> textProps = new Dictionary<Type, PropertyInfo>();
        static string TextOf(Component c)
        {
            var t = c.GetType();
            if (!textProps.TryGetValue(t, out var p))
                textProps[t] = p = t.GetProperties(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(x => x.Name == "text" && x.PropertyType == typeof(string) && x.CanRead);
            return p?.GetValue(c) as string;
        }

        static string PathOf(GameObject go) => go.transform.parent == null ? go.name : PathOf(go.transform.parent.gameObject) + "/" + go.name;

        // Active objects whose name or path (a/b/c, or its end) is the given one, in hierarchy order.
        // "NAME#n" picks the n-th of them (from 1), for objects that share a name.
        static List<GameObject> Match(string name)
        {
            var hash = name.LastIndexOf('#');
            int n = hash > 0 && int.TryParse(name.Substring(hash + 1), out var i) ? i : 0;
            if (n > 0) name = name.Substring(0, hash);
            var all = Roots().SelectMany(r => r.Tree(false)).Where(g => g.name == name || PathOf(g) == name || PathOf(g).EndsWith("/" + name)).ToList();
            return n == 0 ? all : all.Skip(n - 1).Take(1).ToList();
        }

        static bool Clickable(GameObject go)
        {
            var h = ExecuteEvents.GetEventHandler<IPointerClickHandler>(go);
            if (h == null || h.components.OfType<Selectable>().Any(s => !s.IsInteractable())) return false;
            for (var t = go.transform; t != null; t = t.parent)
                if (t.gameObject.components.OfType<CanvasGroup>().Any(g => !g.blocksRaycasts)) return false;
            return true;
        }

        static PointerEventData Point(GameObject go, PointerEventData data = null)
        {
            pointerTarget = go;
            pointer = go.transform.position;
            data ??= new PointerEventData(EventSystem.current) { clickCount = 1 };
            data.position = pointer;
            data.pointerEnter = go;
            return data;
        }

        static bool Fail(string line) { Out.WriteLine(line); return false; }

        /// <summary>Presses the top-most active, interactable button (or other click handler) with that name or path, or else an
        /// object with that name that takes no clicks (scripts reading Input see the press). The mouse is down during the next frame.</summary>
        public static bool Click(string name)
        {
            var go = Match(name).LastOrDefault(Clickable) ?? Match(name).LastOrDefault(g => ExecuteEvents.GetEventHandler<IPointerClickHandler>(g) == null);
            if (go == null) return Fail($"click: no active, interactable button '{name}'");
            var data = Point(go);
            Input.Press(KeyCode.Mouse0);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerDownHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(go, data, ExecuteEvents.pointerClickHandler);
            pointerTarget = null;
            return true;
        }

        /// <summary>Sets an input field's text (onValueChanged) and ends the edit (onEndEdit); on a slider, sets its value (a number).</summary>
        public static bool Type(string name, string text)
        {
            if (Match(name).SelectMany(g => g.components.OfType<Slider>()).LastOrDefault(s => s.IsInteractable()) is Slider slider)
            {
                if (!float.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v)) return Fail($"type: '{text}' is not a number for slider '{name}'");
                try { slider.value = v; } catch (Exception e) { Debug.LogException(e); }
                return true;
            }
            var field = Match(name).SelectMany(g => g.components.OfType<InputField>()).LastOrDefault(f => f.enabled);
            if (field == null) return Fail($"type: no active input field '{name}'");
            try
            {
                field.text = text;
                field.onEndEdit.Invoke(field.text);
            }
            catch (Exception e) { Debug.LogException(e); }
            return true;
        }

        /// <summary>Drags FROM onto TO: pointer down, begin-drag, drag, pointer up, drop on TO, end-drag; the pointer is over TO from the drag on.</summary>
        public static bool Drag(string from, string to)
        {
            var a = Match(from).LastOrDefault();
            var b = Match(to).LastOrDefault();
            if (a == null || b == null) return Fail($"drag: no active object '{(a == null ? from : to)}'");
            var data = Point(a);
            ExecuteEvents.ExecuteHierarchy(a, data, ExecuteEvents.pointerDownHandler);
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(a) ?? ExecuteEvents.GetEventHandler<IBeginDragHandler>(a);
            if (data.pointerDrag == null) { pointerTarget = null; return Fail($"drag: '{from}' cannot be dragged"); }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
            Point(b, data);
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            ExecuteEvents.ExecuteHierarchy(a, data, ExecuteEvents.pointerUpHandler);
            ExecuteEvents.ExecuteHierarchy(b, data, ExecuteEvents.dropHandler);
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            pointerTarget = null;
            return true;
        }

        /// <summary>The key (a KeyCode name, any case: "escape", "space") is down during the next frame.</summary>
        public static bool Key(string name)
        {
            if (!Enum.TryParse<KeyCode>(name, true, out var k) || !Enum.IsDefined(k)) return Fail($"key: unknown key '{name}'");
            Input.Press(k);
            return true;
        }
    }
}
