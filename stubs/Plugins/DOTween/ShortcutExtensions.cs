// Stand-in for DOTween's shortcut extensions on Transform, RectTransform, CanvasGroup and UI graphics.
using System;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening
{
	public static class ShortcutExtensions
	{
		static Tweener On(Tweener t, object target) { return t.SetTarget(target); }

		static Tweener Move(Transform t, bool local, Func<Vector3, Vector3> goal, float duration)
		{
			return On(DOTween.Make(() => local ? t.localPosition : t.position, v => { if (local) t.localPosition = v; else t.position = v; },
				Vector3.zero, duration, (a, b, p) => DOTween.Lerp(a, goal(a), p), (a, b) => Vector3.Distance(a, goal(a))), t);
		}

		/// <summary>
		/// snapping is ignored by every shortcut here, while DOTween rounds the tweened values to
		/// whole numbers when it is true.
		/// </summary>
		public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Move(target, false, a => endValue, duration);
		}

		public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false)
		{
			return Move(target, true, a => endValue, duration);
		}

		public static Tweener DOLocalMoveX(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Move(target, true, a => new Vector3(endValue, a.y, a.z), duration);
		}

		public static Tweener DOLocalMoveY(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Move(target, true, a => new Vector3(a.x, endValue, a.z), duration);
		}

		public static Tweener DOLocalMoveZ(this Transform target, float endValue, float duration, bool snapping = false)
		{
			return Move(target, true, a => new Vector3(a.x, a.y, endValue), duration);
		}

		public static Tweener DOScale(this Transform target, Vector3 endValue, float duration)
		{
			return On(DOTween.Make(() => target.localScale, v => target.localScale = v, endValue, duration, DOTween.Lerp), target);
		}

		public static Tweener DOScale(this Transform target, float endValue, float duration)
		{
			return DOScale(target, new Vector3(endValue, endValue, endValue), duration);
		}

		/// <summary>Scale swings around its start value by punch (negative swings times elasticity), dying out and ending where it began.</summary>
		public static Tweener DOPunchScale(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f)
		{
			return On(DOTween.Make(() => target.localScale, v => target.localScale = v, punch, duration, (a, b, p) => {
				float f = MathF.Sin(p * MathF.PI * (vibrato + 1)) * (1f - p);
				return DOTween.Lerp(a, new Vector3(a.x + b.x, a.y + b.y, a.z + b.z), f < 0f ? f * elasticity : f);
			}), target).SetEase(Ease.Linear);
		}

		static float Shortest(float from, float to)
		{
			float d = (to - from) % 360f;
			return from + (d > 180f ? d - 360f : d < -180f ? d + 360f : d);
		}

		static Tweener Rotate(Transform t, bool local, Vector3 endValue, float duration, RotateMode mode)
		{
			return On(DOTween.Make(() => local ? t.localEulerAngles : t.eulerAngles, v => { if (local) t.localEulerAngles = v; else t.eulerAngles = v; },
				endValue, duration, (a, b, p) => DOTween.Lerp(a,
					mode == RotateMode.LocalAxisAdd ? new Vector3(a.x + b.x, a.y + b.y, a.z + b.z)
					: mode == RotateMode.Fast ? new Vector3(Shortest(a.x, b.x), Shortest(a.y, b.y), Shortest(a.z, b.z)) : b, p)), t);
		}

		public static Tweener DORotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Rotate(target, false, endValue, duration, mode);
		}

		public static Tweener DOLocalRotate(this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			return Rotate(target, true, endValue, duration, mode);
		}

		/// <summary>Adds byValue to the local rotation step by step, so several of these can run on one transform at once.</summary>
		public static Tweener DOBlendableLocalRotateBy(this Transform target, Vector3 byValue, float duration, RotateMode mode = RotateMode.Fast)
		{
			float done = 0f;
			return On(DOTween.Make(() => done, p => {
				var e = target.localEulerAngles;
				target.localEulerAngles = new Vector3(e.x + byValue.x * (p - done), e.y + byValue.y * (p - done), e.z + byValue.z * (p - done));
				done = p;
			}, 1f, duration, DOTween.Lerp), target);
		}

		public static int DOKill(this Component target, bool complete = false)
		{
			return DOTween.Kill(target, complete);
		}
	}

	public static class ShortcutExtensions46
	{
		/// <summary>
		/// snapping is ignored here as well, while DOTween rounds the anchored position to whole
		/// numbers when it is true.
		/// </summary>
		public static Tweener DOAnchorPos(this RectTransform target, Vector2 endValue, float duration, bool snapping = false)
		{
			return DOTween.To(() => target.anchoredPosition, v => target.anchoredPosition = v, endValue, duration).SetTarget(target);
		}

		public static Tweener DOFade(this CanvasGroup target, float endValue, float duration)
		{
			return DOTween.To(() => target.alpha, v => target.alpha = v, endValue, duration).SetTarget(target);
		}

		public static Tweener DOFade(this Graphic target, float endValue, float duration)
		{
			return DOTween.ToAlpha(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
		}

		public static Tweener DOColor(this Graphic target, Color endValue, float duration)
		{
			return DOTween.To(() => target.color, c => target.color = c, endValue, duration).SetTarget(target);
		}
	}
}
