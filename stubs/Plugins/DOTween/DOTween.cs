// Stand-in for the DOTween tweening engine: tweens and sequences run over game time in the frame loop.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;

namespace DG.Tweening.Core
{
	public delegate T DOGetter<out T>();
	public delegate void DOSetter<in T>(T pNewValue);
}

namespace DG.Tweening.Plugins.Options { }

namespace DG.Tweening
{
	public delegate void TweenCallback();

	public enum Ease { Linear, InSine, InOutSine, OutQuad, InCubic, OutCubic, InOutCubic, InQuart, OutQuart, InOutQuart, InQuint, OutQuint, InExpo, OutExpo, InCirc, OutCirc, InBack, OutBack, OutBounce }

	public enum LoopType { Restart, Yoyo }

	public enum RotateMode { Fast, FastBeyond360, LocalAxisAdd }

	public abstract class Tween
	{
		public object id;
		internal object target;
		internal float delay, duration, position;
		internal int loops = 1;
		internal LoopType loopType;
		internal Ease ease = Ease.OutQuad;
		internal AnimationCurve curve;
		internal bool speedBased, started, complete, active = true;
		internal TweenCallback onComplete, onUpdate;

		internal float FullDuration { get { return loops < 0 ? float.PositiveInfinity : delay + duration * loops; } }

		/// <summary>Puts the tween in its state at time t (counted from its start, delay included).</summary>
		internal void Goto(float t)
		{
			position = t;
			if (t < delay && !started) return;
			if (!started) {
				started = true;
				Startup();
			}
			bool done = t >= FullDuration;
			float local = Math.Max(0f, t - delay), p = 1f;
			int loop = 0;
			if (done) {
				loop = loops - 1;
				if (loopType == LoopType.Yoyo && loops % 2 == 0) p = 0f;
			} else if (duration > 0f) {
				loop = (int)(local / duration);
				p = local / duration - loop;
				if (loopType == LoopType.Yoyo && loop % 2 == 1) p = 1f - p;
			}
			Render(curve != null ? curve.Evaluate(p) : Eased(ease, p), loop);
			if (onUpdate != null) onUpdate();
			if (done && !complete) {
				complete = true;
				if (onComplete != null) onComplete();
			} else if (!done) {
				complete = false;
			}
		}

		internal virtual void Startup() { }

		internal abstract void Render(float p, int loop);

		internal static float Eased(Ease ease, float p)
		{
			const float c1 = 1.70158f, c3 = c1 + 1f;
			float q = 1f - p;
			switch (ease) {
				case Ease.Linear: return p;
				case Ease.InSine: return 1f - MathF.Cos(p * MathF.PI / 2f);
				case Ease.InOutSine: return (1f - MathF.Cos(p * MathF.PI)) / 2f;
				case Ease.OutQuad: return 1f - q * q;
				case Ease.InCubic: return p * p * p;
				case Ease.OutCubic: return 1f - q * q * q;
				case Ease.InOutCubic: return p < 0.5f ? 4f * p * p * p : 1f - 4f * q * q * q;
				case Ease.InQuart: return p * p * p * p;
				case Ease.OutQuart: return 1f - q * q * q * q;
				case Ease.InOutQuart: return p < 0.5f ? 8f * p * p * p * p : 1f - 8f * q * q * q * q;
				case Ease.InQuint: return p * p * p * p * p;
				case Ease.OutQuint: return 1f - q * q * q * q * q;
				case Ease.InExpo: return p <= 0f ? 0f : MathF.Pow(2f, 10f * p - 10f);
				case Ease.OutExpo: return p >= 1f ? 1f : 1f - MathF.Pow(2f, -10f * p);
				case Ease.InCirc: return 1f - MathF.Sqrt(Math.Max(0f, 1f - p * p));
				case Ease.OutCirc: return MathF.Sqrt(Math.Max(0f, 1f - q * q));
				case Ease.InBack: return c3 * p * p * p - c1 * p * p;
				case Ease.OutBack: return 1f - c3 * q * q * q + c1 * q * q;
				default: // OutBounce
					const float n = 7.5625f, d = 2.75f;
					if (p < 1f / d) return n * p * p;
					if (p < 2f / d) { p -= 1.5f / d; return n * p * p + 0.75f; }
					if (p < 2.5f / d) { p -= 2.25f / d; return n * p * p + 0.9375f; }
					p -= 2.625f / d;
					return n * p * p + 0.984375f;
			}
		}
	}

	public class Tweener : Tween
	{
		/// <summary>Reads the start value, sets apply and returns the distance to go (for speed-based tweens).</summary>
		internal Func<float> startup;
		internal Action<float> apply;

		internal override void Startup()
		{
			float distance = startup();
			if (speedBased) duration = duration > 0f ? distance / duration : 0f;
		}

		internal override void Render(float p, int loop) { apply(p); }
	}

	public class Sequence : Tween
	{
		readonly List<KeyValuePair<float, Tween>> _tweens = new List<KeyValuePair<float, Tween>>();
		readonly List<KeyValuePair<float, TweenCallback>> _callbacks = new List<KeyValuePair<float, TweenCallback>>();
		internal float lastStart;
		float _time = -1f;
		int _loop;

		internal Sequence() { ease = Ease.Linear; }

		internal Sequence Add(float at, Tween t)
		{
			DOTween.tweens.Remove(t);
			if (t.loops < 0) t.loops = 1;
			_tweens.Add(new KeyValuePair<float, Tween>(at, t));
			lastStart = at;
			duration = Math.Max(duration, at + t.FullDuration);
			return this;
		}

		internal Sequence Add(float at, TweenCallback callback)
		{
			_callbacks.Add(new KeyValuePair<float, TweenCallback>(at, callback));
			lastStart = at;
			duration = Math.Max(duration, at);
			return this;
		}

		internal void KillChildren()
		{
			foreach (var t in _tweens) t.Value.Kill();
		}

		internal override void Render(float p, int loop)
		{
			float time = p * duration, before = _time;
			if (loop != _loop && loopType == LoopType.Restart) before = -1f;
			_loop = loop;
			_time = time;
			foreach (var t in _tweens.ToArray())
				t.Value.Goto(time - t.Key);
			foreach (var c in _callbacks.ToArray())
				if ((before < c.Key && c.Key <= time) || (time <= c.Key && c.Key < before)) c.Value();
		}
	}

	/// <summary>Waits until its tween completes or is killed.</summary>
	class WaitForTween : CustomYieldInstruction
	{
		readonly Tween _tween;

		internal WaitForTween(Tween tween) { _tween = tween; }

		public override bool keepWaiting { get { return _tween.active && !_tween.complete; } }
	}

	public static class DOTween
	{
		internal static readonly List<Tween> tweens = new List<Tween>();

		internal static T Register<T>(T tween) where T : Tween
		{
			PluginRunner.Ensure();
			tweens.Add(tween);
			return tween;
		}

		/// <summary>Advances every playing tween; called each frame by PluginRunner.</summary>
		internal static void Step(float deltaTime)
		{
			foreach (var t in tweens.ToArray()) {
				if (!t.active) continue;
				try {
					if (t.target is UnityEngine.Object o && o == null) throw new InvalidOperationException("its target was destroyed");
					t.Goto(t.position + deltaTime);
				} catch (Exception e) {
					Debug.LogWarning("DOTween: tween killed: " + e.Message);
					t.Kill();
					continue;
				}
				if (t.complete) t.Kill();
			}
		}

		internal static Tweener Make<T>(Func<T> get, Action<T> set, T end, float duration, Func<T, T, float, T> lerp, Func<T, T, float> distance = null)
		{
			var t = new Tweener { duration = duration };
			t.startup = () => {
				T from = get();
				t.apply = p => set(lerp(from, end, p));
				// With no distance function (the Vector2, Color and alpha tweens, and every
				// shortcut that passes none), a speed-based tween gets duration 0 here and jumps
				// to its end on its first step, whereas DOTween turns the speed into a duration
				// from the length of the change.
				return distance == null ? 0f : distance(from, end);
			};
			return Register(t);
		}

		internal static float Lerp(float a, float b, float p) { return a + (b - a) * p; }

		internal static Vector3 Lerp(Vector3 a, Vector3 b, float p) { return new Vector3(Lerp(a.x, b.x, p), Lerp(a.y, b.y, p), Lerp(a.z, b.z, p)); }

		public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration)
		{
			return Make(() => getter(), x => setter(x), endValue, duration, Lerp, (a, b) => Math.Abs(b - a));
		}

		public static Tweener To(DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration)
		{
			return Make(() => getter(), x => setter(x), endValue, duration, (a, b, p) => new Vector2(Lerp(a.x, b.x, p), Lerp(a.y, b.y, p)));
		}

		public static Tweener To(DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration)
		{
			return Make(() => getter(), x => setter(x), endValue, duration, Lerp, (a, b) => Vector3.Distance(a, b));
		}

		public static Tweener To(DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration)
		{
			return Make(() => getter(), x => setter(x), endValue, duration,
				(a, b, p) => new Color(Lerp(a.r, b.r, p), Lerp(a.g, b.g, p), Lerp(a.b, b.b, p), Lerp(a.a, b.a, p)));
		}

		public static Tweener ToAlpha(DOGetter<Color> getter, DOSetter<Color> setter, float endValue, float duration)
		{
			return Make(() => getter().a, a => { var c = getter(); c.a = a; setter(c); }, endValue, duration, Lerp);
		}

		public static Sequence Sequence()
		{
			return Register(new Sequence());
		}

		static int Each(object targetOrId, Action<Tween> action)
		{
			int n = 0;
			if (targetOrId == null) return 0;
			foreach (var t in tweens.ToArray())
				if (t.active && (Equals(t.id, targetOrId) || Equals(t.target, targetOrId))) {
					action(t);
					n++;
				}
			return n;
		}

		public static int Kill(object targetOrId, bool complete = false)
		{
			return Each(targetOrId, t => t.Kill(complete));
		}

		public static int Complete(object targetOrId, bool withCallbacks = false)
		{
			return Each(targetOrId, t => t.Complete(withCallbacks));
		}
	}

	public static class TweenExtensions
	{
		public static void Kill(this Tween t, bool complete = false)
		{
			if (!t.active) return;
			if (complete) t.Complete();
			t.active = false;
			DOTween.tweens.Remove(t);
			(t as Sequence)?.KillChildren();
		}

		/// <summary>
		/// withCallbacks is ignored: jumping a sequence to its end always fires the callbacks it
		/// passes, while DOTween fires a sequence's internal callbacks only when it is true.
		/// </summary>
		public static void Complete(this Tween t, bool withCallbacks = false)
		{
			if (!t.active || t.loops < 0) return;
			t.Goto(t.FullDuration);
			t.Kill();
		}

		/// <summary>Tweens play from their creation on; nothing pauses them.</summary>
		public static T Play<T>(this T t) where T : Tween { return t; }

		public static bool IsActive(this Tween t) { return t.active; }

		public static bool IsComplete(this Tween t) { return t.complete; }

		public static bool IsPlaying(this Tween t) { return t.active && !t.complete; }

		public static YieldInstruction WaitForCompletion(this Tween t) { return new WaitForTween(t); }
	}

	public static class TweenSettingsExtensions
	{
		public static T SetEase<T>(this T t, Ease ease) where T : Tween
		{
			t.ease = ease;
			t.curve = null;
			return t;
		}

		public static T SetEase<T>(this T t, AnimationCurve animCurve) where T : Tween
		{
			t.curve = animCurve;
			return t;
		}

		public static T SetId<T>(this T t, object id) where T : Tween
		{
			t.id = id;
			return t;
		}

		public static T SetTarget<T>(this T t, object target) where T : Tween
		{
			t.target = target;
			return t;
		}

		public static T SetLoops<T>(this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween
		{
			t.loops = loops == 0 ? 1 : loops;
			t.loopType = loopType;
			return t;
		}

		public static T SetDelay<T>(this T t, float delay) where T : Tween
		{
			t.delay = delay;
			return t;
		}

		public static T SetSpeedBased<T>(this T t, bool isSpeedBased = true) where T : Tween
		{
			t.speedBased = isSpeedBased;
			return t;
		}

		public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onComplete = action;
			return t;
		}

		public static T OnUpdate<T>(this T t, TweenCallback action) where T : Tween
		{
			t.onUpdate = action;
			return t;
		}

		public static Sequence Append(this Sequence s, Tween t) { return s.Add(s.duration, t); }

		public static Sequence Insert(this Sequence s, float atPosition, Tween t) { return s.Add(atPosition, t); }

		public static Sequence Join(this Sequence s, Tween t) { return s.Add(s.lastStart, t); }

		public static Sequence AppendInterval(this Sequence s, float interval)
		{
			s.lastStart = s.duration;
			s.duration += interval;
			return s;
		}

		public static Sequence AppendCallback(this Sequence s, TweenCallback callback) { return s.Add(s.duration, callback); }

		public static Sequence InsertCallback(this Sequence s, float atPosition, TweenCallback callback) { return s.Add(atPosition, callback); }
	}
}
