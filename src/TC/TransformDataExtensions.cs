/*
 * Moves a transform to a TransformData snapshot, either at once or through DOTween. For the
 * tweened form, three tweens (position, rotation and scale) are inserted at the same delay into
 * one sequence, so they start and end together. The Transform overloads snapshot the target first,
 * so later moves of the target are not followed.
 */
using DG.Tweening;
using UnityEngine;

namespace TC
{
    public static class TransformDataExtensions
    {
        public static void SetTransformData(this Transform t, TransformData data)
        {
            t.position = data.WorldPosition;
            t.eulerAngles = data.EulerAngles;
            t.localScale = data.LocalScale;
        }

        public static YieldInstruction TweenToTransform(this Transform t, TransformData data, float duration, float delay = 0f, Ease ease = Ease.OutQuad)
        {
            // WaitForCompletion gives an instruction a coroutine can yield on until the whole
            // sequence ends.
            return DOTween.Sequence().InsertTweenToTransform(t, data, duration, delay, ease).WaitForCompletion();
        }

        public static YieldInstruction TweenToTransform(this Transform t, Transform target, float duration, float delay = 0f, Ease ease = Ease.OutQuad)
        {
            return t.TweenToTransform(new TransformData(target), duration, delay, ease);
        }

        public static Sequence InsertTweenToTransform(this Sequence s, Transform t, TransformData data, float duration, float delay = 0f, Ease ease = Ease.OutQuad)
        {
            s.Insert(delay, t.DOMove(data.WorldPosition, duration).SetEase(ease));
            s.Insert(delay, t.DORotate(data.EulerAngles, duration).SetEase(ease));
            s.Insert(delay, t.DOScale(data.LocalScale, duration).SetEase(ease));
            return s;
        }

        public static Sequence InsertTweenToTransform(this Sequence s, Transform t, Transform target, float duration, float delay = 0f, Ease ease = Ease.OutQuad)
        {
            return s.InsertTweenToTransform(t, new TransformData(target), duration, delay, ease);
        }

        /// <summary>
        /// Vector3 is a struct passed by value, so these helpers return a changed copy and leave
        /// the caller's vector untouched. For example, (1,2,3).SetY(5) gives (1,5,3).
        /// </summary>
        public static Vector3 SetX(this Vector3 v, float x)
        {
            v.x = x;
            return v;
        }

        public static Vector3 SetY(this Vector3 v, float y)
        {
            v.y = y;
            return v;
        }

        public static Vector3 SetZ(this Vector3 v, float z)
        {
            v.z = z;
            return v;
        }
    }
}
