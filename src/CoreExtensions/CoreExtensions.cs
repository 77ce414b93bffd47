/*
 * Gathers extension helpers for Unity types, plus tools for composing coroutines. The GameObject
 * and Transform helpers either recurse through a hierarchy or look only at direct children.
 * GameObjectPool recycles objects by treating inactive ones as free. The MonoBehaviour helpers
 * start coroutines on the given script and can merge several into one that runs them in parallel
 * or in sequence, with optional delays. They can also wrap that work as IAsyncOp objects whose
 * Done flag turns true when the work completes, and WaitFor and Merge poll that flag once per
 * frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OBDALIA.Utils;
using UnityEngine;
using Color = UnityEngine.Color;
using UnityEngine.UI;

namespace CoreExtensions
{
    public static class TimeSpanExtensions
    {
        public static string GetDisplayString(this TimeSpan span)
        {
            // Seconds always appear. A larger unit is prefixed only once the span's total reaches
            // it, using the remainder parts, so 62 seconds prints "1m 2s" and one hour plus three
            // seconds prints "1h 0m 3s".
            var writtenSpan = "" + span.Seconds + "s";
            if (span.TotalMinutes >= 1)
            {
                writtenSpan = "" + span.Minutes + "m " + writtenSpan;
            }
            if (span.TotalHours >= 1)
            {
                writtenSpan = "" + span.Hours + "h " + writtenSpan;
            }
            if (span.TotalDays >= 1)
            {
                writtenSpan = "" + span.Days + "d " + writtenSpan;
            }
            return writtenSpan;
        }
    }

    public static class TransformExtensions
    {
        public static string GetPath(this Transform transform)
        {
            // Unity's bool test returns null for a missing or destroyed transform. The path is
            // built from leaf to root by prepending names, giving for example "/Root/Arm/Hand".
            if (!transform)
                return null;

            string path = "/" + transform.gameObject.name;
            Transform parentNode = transform.parent;
            while (parentNode != null)
            {
                path = "/" + parentNode.gameObject.name + path;
                parentNode = parentNode.parent;
            }

            return path;
        }

        public static void CloneLocal(this Transform transform, ref Transform t)
        {
            // Copies this transform's world position and rotation, together with its local scale,
            // onto t.
            t.position = transform.position;
            t.rotation = transform.rotation;
            t.localScale = transform.localScale;
        }

        public static void CloneLocal(this Transform transform, ref GameObject obj)
        {
            obj.transform.position = transform.position;
            obj.transform.rotation = transform.rotation;
            obj.transform.localScale = transform.localScale;
        }

        public static void CloneWorld(this Transform transform, ref Transform t)
        {
            // Copies local position, rotation and scale, so the two transforms match in world
            // space only when they have the same parent.
            t.localPosition = transform.localPosition;
            t.localRotation = transform.localRotation;
            t.localScale = transform.localScale;
        }

        public static void CloneWorld(this Transform transform, ref GameObject obj)
        {
            obj.transform.localPosition = transform.localPosition;
            obj.transform.localRotation = transform.localRotation;
            obj.transform.localScale = transform.localScale;
        }

        public static int GetActiveChildCount(this Transform transform)
        {
            var count = 0;
            // Counts direct children only and reads activeSelf, so a child is still counted while
            // this object itself is inactive.
            for (var i = 0; i < transform.childCount; i++)
            {
                if (transform.GetChild(i).gameObject.activeSelf)
                    count++;
            }
            return count;
        }

        public static int GetChildCountInRange(this Transform transform, Vector3 position, float range)
        {
            var count = 0;
            for (var i = 0; i < transform.childCount; i++)
            {
                // Checks direct children only, by world position; a child exactly range away is
                // counted.
                if (Vector3.Distance(transform.GetChild(i).position, position) <= range)
                    count++;
            }
            return count;
        }

    }

    public static class FloatExtensions
    {
        public static float Square(this float d)
        {
            return d * d;
        }

        public static float ComputeInterest(this float d)
        {
            // e^(ln d × deltaTime) equals d^deltaTime, turning a per-second factor into this
            // frame's factor: d = 0.5 with deltaTime 0.5 gives about 0.707. A d of 0 gives 0, and
            // a negative d gives NaN.
            return Mathf.Pow((float)Math.E, Mathf.Log(d) * Time.deltaTime);
        }

        public static void Clamp360(ref this float d)
        {
            // Adds or subtracts 360 only once: 500 becomes 140, but 800 becomes 440. Exactly ±360
            // is left unchanged.
            if (d > 360)
            {
                d -= 360;
            }
            else if (d < -360)
            {
                d += 360;
            }
        }
    }

    public static class Vector2Extensions
    {
        public static Vector3 GetVector3(this Vector2 v, float z = 0.0f)
        {
            return new Vector3(v.x, v.y, z);
        }

        public static Vector2 GetNormalized(this Vector2 d)
        {
            // Vector2 is a struct, so normalizing this copy leaves the caller's vector untouched.
            var t = d;
            t.Normalize();
            return t;
        }

        public static Vector2 ComputeInterest(this Vector2 d)
        {
            // A Vector3 is built and implicitly converted, which keeps only x and y.
            return new Vector3(
                Mathf.Pow((float)Math.E, Mathf.Log(d.x) * Time.deltaTime),
                Mathf.Pow((float)Math.E, Mathf.Log(d.y) * Time.deltaTime)
                );
        }
    }

    public static class Vector3Extensions
    {
        public static Vector2 GetVector2(this Vector3 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static Vector3 GetNormalized(this Vector3 d)
        {
            var t = d;
            t.Normalize();
            return t;
        }

        public static Vector3 GetScaled(this Vector3 d, Vector3 scale)
        {
            var t = d;
            // This is a component-wise product: (1,2,3) scaled by (2,0,1) gives (2,0,3).
            t.Scale(scale);
            return t;
        }

        public static Vector3 ComputeInterest(this Vector3 d)
        {
            return new Vector3(
                Mathf.Pow((float)Math.E, Mathf.Log(d.x) * Time.deltaTime),
                Mathf.Pow((float)Math.E, Mathf.Log(d.y) * Time.deltaTime),
                Mathf.Pow((float)Math.E, Mathf.Log(d.z) * Time.deltaTime)
                );
        }
    }

    public static class ColorExtensions
    {
        public static Color Alpha(this Color c, float alpha)
        {
            var t = c;
            t.a = alpha;
            return t;
        }

        public static Color ModulateAlpha(this Color c, float alpha)
        {
            var t = c;
            // Multiplies alpha instead of replacing it: 0.8 modulated by 0.5 gives 0.4.
            t.a *= alpha;
            return t;
        }
    }

    public static class GraphicExtensions
    {
        public static void SetAlpha(this Graphic graphic, float alpha)
        {
            // Color is a struct, so the changed copy must be assigned back for the graphic to
            // change.
            graphic.color = graphic.color.Alpha(alpha);
        }
    }

    public static class GameObjectExtensions
    {
        public static GameObject Instantiate(this GameObject prefabObj, bool stripCloneString = true)
        {
            var obj = UnityEngine.GameObject.Instantiate(prefabObj) as GameObject;
            if (stripCloneString)
            {
                // Replace removes every occurrence, so "Enemy(Clone)" becomes "Enemy".
                obj.name = obj.name.Replace("(Clone)", string.Empty);
            }

            return obj;
        }

        public static GameObject Instantiate(this GameObject prefabObj, Vector3 position, Quaternion rotation, bool stripCloneString = true)
        {
            var obj = UnityEngine.GameObject.Instantiate(prefabObj, position, rotation) as GameObject;
            if (stripCloneString)
            {
                obj.name = obj.name.Replace("(Clone)", string.Empty);
            }

            return obj;
        }

        public static GameObject Instantiate(this GameObject prefabObj, Vector3 position, Quaternion rotation, string cloneName)
        {
            var obj = UnityEngine.GameObject.Instantiate(prefabObj, position, rotation) as GameObject;

            obj.name = cloneName;

            return obj;
        }

        public static T GetOrAddComponent<T>(this GameObject obj) where T : Component
        {
            var t = obj.GetComponent<T>();
            // Adds a component only when none of type T is already present, so repeated calls
            // return the same component.
            return t != null ? t : obj.AddComponent<T>();
        }

        public static void DestroyTreeImmediate(this GameObject obj)
        {
            // Depth-first, so every descendant is destroyed before its parent.
            foreach (var child in obj.transform)
            {
                DestroyTreeImmediate(((Transform)child).gameObject);
            }
            UnityEngine.Object.DestroyImmediate(obj);
        }

        public static void SetLayerRecursively(this GameObject obj, int layer)
        {
            foreach (var child in obj.transform)
            {
                SetLayerRecursively(((Transform)child).gameObject, layer);
            }

            obj.layer = layer;
        }

        /// <summary>
        /// Runs a pre-order, depth-first search that appends the first T found on this object and
        /// on each descendant. Passing an existing list appends to it, and that same list is
        /// returned.
        /// </summary>
        public static List<T> FindChildren_TransformSearch<T>(this GameObject obj, List<T> components = null) where T : Component
        {
            if (components == null)
                components = new List<T>();

            var c = obj.GetComponent<T>();
            if (c)
                components.Add(c);

            foreach (Transform child in obj.transform)
            {
                FindChildren_TransformSearch(child.gameObject, components);
            }

            return components;
        }

        public static void RecursivelyDisableEffects(this GameObject obj)
        {
            // Turns off emission on every ParticleSystem in the hierarchy, visiting this object
            // before its children.
            var ps = obj.GetComponent<ParticleSystem>();
            if (ps)
                ps.enableEmission = false;

            foreach (Transform child in obj.transform)
            {
                RecursivelyDisableEffects(child.gameObject);
            }
        }
    }

    /// <summary>
    /// Holds a list of pooled objects in which an inactive object counts as free; the pool itself
    /// never activates or deactivates anything.
    /// </summary>
    public class GameObjectPool
    {
        public List<GameObject> pool;

        public GameObjectPool()
        {
            this.pool = new List<GameObject>();
        }

        public GameObjectPool(int reserve)
        {
            this.pool = new List<GameObject>(reserve);
        }

        public void Add(GameObject obj)
        {
            this.pool.Add(obj);
        }

        public void Remove(GameObject obj)
        {
            this.pool.Remove(obj);
        }

        public GameObject GetFreeObject()
        {
            foreach (var obj in this.pool)
            {
                // Returns the first inactive object in list order and leaves it inactive, so the
                // caller must activate it or the same object comes back next time. Returns null
                // when every object is active.
                if (!obj.activeSelf)
                {
                    return obj;
                }
            }

            return null;
        }

        public GameObject this[int index]
        {
            get
            {

                // An index past the end gives null, but a negative index still throws from the
                // list.
                if (index >= this.pool.Count)
                    return null;

                return this.pool[index];
            }
        }

        public int Count
        {
            get
            {
                return this.pool.Count;
            }
        }

        /// <summary>
        /// Lets foreach run over the pool by pattern; Count is re-read on every step.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < this.pool.Count; i++)
            {
                yield return this.pool[i];
            }
        }
    }

    public static class MonoBehaviourExtensions
    {
        public static Coroutine StartAndWaitFor(this MonoBehaviour script, IEnumerator e)
        {
            // Only starts the coroutine; the wait happens when a calling coroutine yields the
            // returned Coroutine.
            return script.StartCoroutine(e);
        }

        public static Coroutine WaitFor(this MonoBehaviour script, IAsyncOp op)
        {
            // Polls op.Done once per frame until it is true.
            return script.WaitUntil(new AsyncCondition(() => op.Done));
        }

        public static Coroutine WaitFor(this MonoBehaviour script, List<IAsyncOp> ops)
        {
            // Waits on each op in turn, so it finishes only after all are done, in whatever order
            // they finish.
            return script.StartAndWaitFor(script.Merge(ops));
        }

        public static Coroutine WaitFor(this MonoBehaviour script, params IAsyncOp[] ops)
        {
            return script.StartAndWaitFor(script.Merge(ops));
        }

        public static Coroutine StartAndWaitForParallelExecution(this MonoBehaviour script, params IEnumerator[] ops)
        {
            return script.StartAndWaitForParallelExecution(new List<IEnumerator>(ops));
        }

        public static Coroutine StartAndWaitForParallelExecution(this MonoBehaviour script, float delay, float interval, params IEnumerator[] ops)
        {
            return script.StartAndWaitForParallelExecution(new List<IEnumerator>(ops), delay, interval);
        }

        public static Coroutine StartAndWaitForParallelExecution(this MonoBehaviour script, List<IEnumerator> e, float delay = 0, float interval = 0)
        {
            return script.StartCoroutine(script.ParallelMerge(e, delay, interval));
        }

        public static Coroutine StartAndWaitForSerialExecution(this MonoBehaviour script, params IEnumerator[] ops)
        {
            return script.StartAndWaitForSerialExecution(new List<IEnumerator>(ops));
        }

        public static Coroutine StartAndWaitForSerialExecution(this MonoBehaviour script, List<IEnumerator> e)
        {
            return script.StartCoroutine(script.SerialMerge(e));
        }

        public static IEnumerator ParallelMerge(this MonoBehaviour script, params IEnumerator[] enumerators)
        {
            return script.ParallelMerge(new List<IEnumerator>(enumerators));
        }

        public static IEnumerator ParallelMerge(this MonoBehaviour script, float delay, float interval, params IEnumerator[] enumerators)
        {
            return script.ParallelMerge(new List<IEnumerator>(enumerators), delay, interval);
        }

        public static IEnumerator ParallelMerge(this MonoBehaviour script, List<IEnumerator> enumerators, float delay = 0.0f, float interval = 0.0f)
        {
            // Keeps each started coroutine so the second loop can wait for all of them.
            List<Coroutine> coroutines = new List<Coroutine>();

            bool first = true;
            foreach (var e in enumerators)
            {
                // delay comes only before the first start, and interval separates the later
                // starts: three routines with delay 1 and interval 0.5 start at 1, 1.5 and 2
                // seconds.
                if (first && delay > 0.0f)
                    yield return new WaitForSeconds(delay);

                if (!first && interval > 0.0f)
                    yield return new WaitForSeconds(interval);

                coroutines.Add(script.StartCoroutine(e));
                first = false;
            }

            // Yielding each Coroutine in turn waits until it ends, so the merge completes only
            // after every routine has ended.
            foreach (Coroutine c in coroutines)
                yield return c;
        }

        public static IEnumerator Merge(this MonoBehaviour script, List<IAsyncOp> ops)
        {
            foreach (var op in ops)
            {
                // An op that is already done costs no frame; otherwise Done is checked once per
                // frame.
                while (!op.Done)
                    yield return null;
            }
        }

        public static IEnumerator Merge(this MonoBehaviour script, params IAsyncOp[] ops)
        {
            return script.Merge(new List<IAsyncOp>(ops));
        }

        public static IEnumerator SerialMerge(this MonoBehaviour script, params IEnumerator[] enumerators)
        {
            return script.SerialMerge(new List<IEnumerator>(enumerators));
        }

        public static IEnumerator SerialMerge(this MonoBehaviour script, float delay, float interval, params IEnumerator[] enumerators)
        {
            return script.SerialMerge(new List<IEnumerator>(enumerators), delay, interval);
        }

        /// <summary>
        /// Each routine must finish before the next one starts, and interval is counted from that
        /// finish: with delay 1 and interval 0.5, the second routine starts half a second after the
        /// first ends.
        /// </summary>
        public static IEnumerator SerialMerge(this MonoBehaviour script, List<IEnumerator> enumerators, float delay = 0.0f, float interval = 0.0f)
        {
            bool first = true;
            foreach (var e in enumerators)
            {
                if (first && delay > 0.0f)
                    yield return new WaitForSeconds(delay);

                if (!first && interval > 0.0f)
                    yield return new WaitForSeconds(interval);

                yield return script.StartCoroutine(e);
                first = false;
            }
        }

        /// <summary>
        /// Starts its monitoring coroutine in the constructor, so the work begins at once and Done
        /// turns true only after it completes. If the script's coroutines are stopped first, Done
        /// stays false.
        /// </summary>
        private class AsyncCoroutineOp : IAsyncOp
        {
            public AsyncCoroutineOp(MonoBehaviour script, IEnumerator enumerator)
            {
                this.Done = false;
                script.StartCoroutine(Monitor(script, enumerator));
            }

            public AsyncCoroutineOp(MonoBehaviour script, AsyncCondition condition)
            {
                this.Done = false;
                script.StartCoroutine(Monitor(script, condition));
            }

            public bool Done { get; protected set; }

            protected IEnumerator Monitor(MonoBehaviour script, IEnumerator enumerator)
            {
                yield return script.StartCoroutine(enumerator);
                this.Done = true;
            }

            protected IEnumerator Monitor(MonoBehaviour script, AsyncCondition condition)
            {
                yield return script.WaitUntil(condition);
                this.Done = true;
            }
        }

        private class AsyncCoroutineOp<T> : IAsyncOp, IAsyncOp<T>
        {
            public AsyncCoroutineOp(MonoBehaviour script, IEnumerator enumerator)
            {
                script.StartCoroutine(Monitor(script, enumerator));
            }

            public bool Done { get; protected set; }
            public T Value { get; protected set; }

            protected IEnumerator Monitor(MonoBehaviour script, IEnumerator enumerator)
            {
                var routine = new AsyncRoutine<T>(enumerator);
                yield return script.StartCoroutine(routine);
                // Value is copied before Done is set, so a caller that sees Done also sees the
                // result.
                this.Value = routine.Value;
                this.Done = true;
            }
        }

        /// <summary>
        /// The returned op is already running; there is no separate start call.
        /// </summary>
        public static IAsyncOp AsyncParallelMerge(this MonoBehaviour script, List<IEnumerator> enumerators, float delay = 0.0f, float interval = 0.0f)
        {
            return new AsyncCoroutineOp(script, script.ParallelMerge(enumerators, delay, interval));
        }

        public static IAsyncOp AsyncSerialMerge(this MonoBehaviour script, List<IEnumerator> enumerators, float delay = 0.0f, float interval = 0.0f)
        {
            return new AsyncCoroutineOp(script, script.SerialMerge(enumerators, delay, interval));
        }

        public static IAsyncOp AsyncOp(this MonoBehaviour script, IEnumerator coroutine)
        {
            return new AsyncCoroutineOp(script, coroutine);
        }

        public static IAsyncOp AsyncOp(this MonoBehaviour script, AsyncCondition condition)
        {
            return new AsyncCoroutineOp(script, condition);
        }

        public static IAsyncOp<T> AsyncOp<T>(this MonoBehaviour script, IEnumerator coroutine)
        {
            return new AsyncCoroutineOp<T>(script, coroutine);
        }

        /// <summary>
        /// This is an extension method, separate from Unity's WaitUntil yield instruction; it
        /// starts a coroutine that checks condition once per frame.
        /// </summary>
        public static Coroutine WaitUntil(this MonoBehaviour script, AsyncCondition condition)
        {
            return script.StartCoroutine(script.AsyncConditionCoroutine(condition));
        }

        /// <summary>
        /// Given a asynchronous condition method, this will wait until the given argument is true.
        /// </summary>
        private static IEnumerator AsyncConditionCoroutine(this MonoBehaviour script, AsyncCondition condition)
        {
            // The first check runs as soon as the coroutine starts, so a condition that is already
            // true ends it without waiting a frame.
            while (!condition())
                yield return null;
        }

        public static I GetInterfaceComponent<I>(this MonoBehaviour script) where I : class
        {
            // The non-generic GetComponent accepts an interface type, and the as cast gives null
            // when no component implements I.
            return script.GetComponent(typeof(I)) as I;
        }
    }
}
