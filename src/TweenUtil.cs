/*
 * A non-extension form of TransformDataExtensions.TweenToTransform that forwards every argument
 * and supplies no defaults.
 */
using DG.Tweening;
using TC;
using UnityEngine;

public static class TweenUtil
{
    public static YieldInstruction TweenToTransform(Transform t, Transform target, float duration, float delay, Ease ease)
    {
        return t.TweenToTransform(target, duration, delay, ease);
    }
}
