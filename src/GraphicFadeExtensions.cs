/*
 * DOTween shortcuts that fade a UI Graphic's alpha fully in or out, by default over a quarter
 * second.
 */
using DG.Tweening;
using UnityEngine.UI;

public static class GraphicFadeExtensions
{
    public static Tweener FadeIn(this Graphic g, float duration = 0.25f)
    {
        return g.DOFade(1f, duration);
    }

    public static Tweener FadeOut(this Graphic g, float duration = 0.25f)
    {
        return g.DOFade(0f, duration);
    }
}
