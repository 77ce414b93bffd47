// Stand-in for the Unity engine: MonoBehaviour, coroutines, yield instructions and invokes.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        [NonSerialized] internal bool awoken, started, onEnabled;

        public Coroutine StartCoroutine(IEnumerator routine) => Engine.StartCoroutine(this, routine, null);
        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);
        public Coroutine StartCoroutine(string methodName, object value) =>
            Engine.StartCoroutine(this, Engine.SendMessage(this, methodName, value, true) as IEnumerator, methodName);
        public void StopCoroutine(string methodName) => Engine.StopCoroutines(c => c.owner == this && c.name == methodName);
        public void StopCoroutine(IEnumerator routine) => Engine.StopCoroutines(c => c.owner == this && c.root == routine);
        public void StopCoroutine(Coroutine routine) => Engine.StopCoroutines(c => c == routine);
        public void StopAllCoroutines() => Engine.StopCoroutines(c => c.owner == this);

        public void Invoke(string methodName, float time) => InvokeRepeating(methodName, time, 0);
        public void InvokeRepeating(string methodName, float time, float repeatRate) =>
            Engine.invokes.Add(new Engine.Invocation { owner = this, name = methodName, at = Time.time + time, repeat = repeatRate });
        public void CancelInvoke() => Engine.invokes.RemoveAll(i => i.owner == this);
        public void CancelInvoke(string methodName) => Engine.invokes.RemoveAll(i => i.owner == this && i.name == methodName);
        public bool IsInvoking(string methodName) => Engine.invokes.Exists(i => i.owner == this && i.name == methodName);

    }

    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string name;
        internal IEnumerator root;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        internal int readyFrame;
        internal float until;
        internal bool done;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }
    public sealed class WaitForEndOfFrame : YieldInstruction { }
    public sealed class WaitForFixedUpdate : YieldInstruction { }

    // Deriving from YieldInstruction lets plug-ins hand one out where a YieldInstruction is declared.
    public abstract class CustomYieldInstruction : YieldInstruction, IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitForSecondsRealtime : CustomYieldInstruction
    {
        readonly float until;
        public WaitForSecondsRealtime(float time) { until = Time.realtimeSinceStartup + time; }
        public override bool keepWaiting => Time.realtimeSinceStartup < until;
    }
    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => !predicate();
    }
    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting => predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        internal bool done;
        public bool isDone => done;
        /// <summary>
        /// Progress is only 0 or 1 in this stub, unlike Unity, which reports values in between
        /// while the operation runs.
        /// </summary>
        public float progress => done ? 1 : 0;
    }
    public class AssetBundleCreateRequest : AsyncOperation
    {
        /// <summary>
        /// The request is complete as soon as it is made in this stub, unlike Unity, where loading
        /// finishes later.
        /// </summary>
        public AssetBundleCreateRequest() { done = true; }
        public AssetBundle assetBundle { get; internal set; }
    }
}
