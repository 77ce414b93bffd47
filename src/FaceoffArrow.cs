/*
 * Shows a directional arrow on the court with a diamond that displays the current faceoff's shot
 * count. Show places and orients the rig for the current PlayType, then runs one DOTween sequence.
 * The arrow is revealed by scrolling its alpha texture while its saturation rises along a curve,
 * the diamond fades in after that, and the arrow then fades out. Awake must run first because it
 * caches the material that Show and the reveal tweens write to. UpdateValue rewrites the count and
 * punches its scale only when the shown text would change.
 */
using TC;
using OBDALIA.NBAEngine.Models;
using TMPro;
using UnityEngine;
using DG.Tweening;

public class FaceoffArrow : MonoBehaviour
{
    public CanvasGroup ScoreDiamond;
    public TextMeshProUGUI Score;
    public Renderer Arrow;

    public float ArrowRevealDuration = .5f;
    public float ArrowFadeDelay = .5f;
    public float ArrowFadeDuration = .5f;

    public AnimationCurve SaturationCurve;

    public float DiamondFadeDuration = .25f;
    public float ScorePunchDuration = .5f;

    Material _m;

    public PlayType PlayType { get; set; }

    public YieldInstruction Show()
    {
        // For Defense the arrow is yawed 180° and shifted 1.1 along z, and the score text gets its
        // own 180° roll about z; Offense leaves both at zero.
        this.transform.localEulerAngles = new Vector3(0f, PlayType == PlayType.Offense ? 0f : 180f, 0f);
        this.transform.localPosition = new Vector3(0f, .5f, PlayType == PlayType.Offense ? 0f : 1.1f);
        Score.transform.localEulerAngles = new Vector3(0f, 0f, PlayType == PlayType.Offense ? 0f : 180f);
        ScoreDiamond.alpha = 0f;

        var shotCount = StateHandler.Instance
            .State.GetShotCountForFaceoffIndex(StateHandler.Instance.State.FaceoffIndex);
        Score.text = GetFormattedValue(shotCount);

        // The reveal starts at offset (0,1) and tweens to zero, so this reset is what lets Show
        // replay after a previous run left the offset at zero.
        _m.color = Color.white;
        _m.SetTextureOffset("_AlphaTex", new Vector2(0f, 1f));
        _m.SetFloat("_Saturation", 0f);

        var s = DOTween.Sequence();
        s.Append(DOTween.To(() => _m.GetTextureOffset("_AlphaTex"), x => _m.SetTextureOffset("_AlphaTex", x), Vector2.zero, ArrowRevealDuration));
        // Append places the diamond fade after the reveal: with the defaults it runs from 0.5s to
        // 0.75s.
        s.Append(DOTween.To(() => ScoreDiamond.alpha, x => ScoreDiamond.alpha = x, 1f, DiamondFadeDuration));

        // Insert at 0 runs the saturation ramp alongside the texture reveal rather than after it.
        s.Insert(0f, DOTween.To(() => _m.GetFloat("_Saturation"), x => _m.SetFloat("_Saturation", x), .5f, ArrowRevealDuration)
            .SetEase(SaturationCurve));
        // With the defaults the arrow's fade starts at 0.5 + 0.5 = 1.0s and ends at 1.5s, which
        // sets the sequence's total length.
        s.Insert(ArrowRevealDuration + ArrowFadeDelay, DOTween.To(() => _m.color, x => _m.color = x, Util.ColorWithAlpha(Color.white, 0f),
                    ArrowFadeDuration));

        return s.WaitForCompletion();
    }

    /// <summary>
    /// Without animation this returns null, so a coroutine yielding it resumes on the next frame.
    /// </summary>
    public YieldInstruction Hide(bool animate = true)
    {
        if (animate)
        {
            var t = DOTween.To(() => ScoreDiamond.alpha, x => ScoreDiamond.alpha = x, 0f, DiamondFadeDuration);
            return t.WaitForCompletion();
        }

        ScoreDiamond.alpha = 0f;
        return null;
    }

    public YieldInstruction UpdateValue()
    {
        var s = DOTween.Sequence();

        var shotCount = StateHandler.Instance
            .State.GetShotCountForFaceoffIndex(StateHandler.Instance.State.FaceoffIndex);

        var formattedValue = GetFormattedValue(shotCount);
        // Returning null here means callers do not wait, and no punch plays for an unchanged
        // count.
        if (Score.text.Equals(formattedValue))
        {
            return null; //No change.
        }

        Score.text = formattedValue;

        // The punch amount equals the current scale, with one vibration and full elasticity.
        s.Append(Score.transform.DOPunchScale(Score.transform.localScale, ScorePunchDuration, 1, 1f));

        return s.WaitForCompletion();
    }

    private string GetFormattedValue(int value)
    {
        // For 3 this yields "3" on one line and "shots" below it, 40 size units smaller via the
        // TextMeshPro size tag.
        return string.Format("{0}\n<size=-40>shots</size>", value);
    }

    protected void Awake()
    {
        // Renderer.material gives this renderer its own material instance, so later edits do not
        // touch other users of the shared material.
        _m = Arrow.material;
        _m.SetTextureOffset("_AlphaTex", new Vector2(0f, 1f));

        Hide(animate: false);
    }


}
