/*
 * Common contract for card UI controllers: positioning, scaling, parenting, visibility and
 * destruction, iTween-based scale, move and rotate animations over a duration, and glow effects,
 * plus access to the view transform, contents and event handler.
 */
using UnityEngine;
using System;

/// <summary>
/// Interface for card UI reused across project.
/// </summary>
public interface ICardUIController 
{
    Vector3 Position { get; }
    Transform ViewTransform { get; }
    GameObject ViewContents { get; }
    EventHandler Events { get; }

    void SetPosition(Vector3 position, bool isLocal = false);
    void SetScale(Vector3 position);
    void StretchHorizontally();
    void SetViewHeight(float height);
    void SetParent(Transform parent);
    void Hide();
    void Show();
    void Destroy();
    void ScaleTo(Vector3 scale, float duration, iTween.EaseType easing = iTween.EaseType.linear, bool isLocal = true);
    void MoveTo(Vector3 position, float duration, iTween.EaseType easing = iTween.EaseType.linear, bool isLocal = true);
    /// <summary>
    /// Unlike ScaleTo and MoveTo, RotateTo has no defaults, so callers must pass easing and
    /// isLocal.
    /// </summary>
    void RotateTo(Vector3 position, float duration, iTween.EaseType easing, bool isLocal);
    void EnableGlowEffect(ViewDynamics.CardViewGlowEffects effect);
    void EnableGlowEffect(ViewDynamics.CardViewGlowEffects effect, Color colorTint);
}
