/*
 * Shows a "N PTS" score label that fades in and out through its CanvasGroup and gives a
 * punch-scale pulse whenever Score is assigned.
 */
using DG.Tweening;
using TC;
using TMPro;
using UnityEngine;

public class ScoreBox : MonoBehaviour
{
    public TextMeshProUGUI ScoreLabel;
    public float PunchScale = 1.2f;

    private int _score;
    private Tweener _punchTween, _fadeTween;

    public void Start()
    {
        Reset();
    }

    public void Show(bool animate = true)
    {
        // Show puts the label back to "0 PTS" but leaves the stored _score unchanged.
        Reset();
        ShowHide(true, animate);
    }

    public void Hide(bool animate = true)
    {
        ShowHide(false, animate);
    }

    private void Reset()
    {
        ScoreLabel.text = "0 PTS";
    }

    private void ShowHide(bool show, bool animate)
    {
        // The running fade is killed first, so a new show or hide never competes with an old tween
        // on the same alpha.
        if (_fadeTween != null)
        {
            _fadeTween.Kill();
        }
        var cg = GetComponent<CanvasGroup>();
        var value = !show ? 0.0f : 1f;
        if (animate)
        {
            _fadeTween = DOTween.To(() => cg.alpha, (x) => cg.alpha = x, value, 0.5f);
        }
        else
        {
            cg.alpha = value;
        }
    }

    public int Score
    {
        get
        {
            return _score;
        }
        set
        {
            _score = value;
            if (_punchTween != null)
            {
                // Kill(true) completes the previous punch, which returns the label to its resting
                // scale before the next pulse starts.
                _punchTween.Kill(true);
            }
            _punchTween = ScoreLabel.transform.DOPunchScale(Vector3.one * (PunchScale - 1), 0.25f);
            ScoreLabel.text = string.Format("{0} PTS", _score);
        }
    }
}
