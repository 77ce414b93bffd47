/*
 * Animates the end-of-game card for a regular season match. CreateClone instantiates the card
 * prefab, stores the match and calls Configure, which hides the cover, the result letter and both
 * suffixes. AnimateIn then slides the card in and plays a win or loss effect on the matching
 * suffix. Finally it moves the result letter into place while that suffix fades out. The explicit
 * interface members let SeasonGameEndView reach the card's transform and game object.
 */
using DG.Tweening;
using static Season;
using System.Collections;
using OBDALIA.ObjectRegistry;
using TMPro;
using UnityEngine;

public class RegularSeasonGameEndCard : RegularSeasonGameCard, SeasonGameEndView.IEndCard
{
    public TextMeshProUGUI WinLetter;
    public TextMeshProUGUI WinSuffix;

    public TextMeshProUGUI LossLetter;
    public TextMeshProUGUI LossSuffix;

    public AnimationCurve LossBounce;

    protected override void Configure()
    {
        base.Configure();

        InactiveCover.gameObject.SetActive(false);
        WonLossLetter.gameObject.SetActive(false);
        WinSuffix.gameObject.SetActive(false);
        LossSuffix.gameObject.SetActive(false);
    }

    public override IEnumerator AnimateIn()
    {
        RectTransform rT = gameObject.GetComponent<RectTransform>();
        rT.anchoredPosition = new Vector2(600, rT.anchoredPosition.y);

        InactiveCover.gameObject.SetActive(true);

        // Only the 0.3s slide is awaited, so the win or loss effect can start while the 0.5s cover
        // fade is still running.
        Tween slideIn = rT.DOLocalMoveX(0, 0.3f).SetEase(Ease.OutCubic);
        InactiveCover.FadeIn(0.5f);

        yield return slideIn.WaitForCompletion();
        TextMeshProUGUI letter;
        TextMeshProUGUI suffix;

        if (_match.Win)
        {
            letter = WinLetter;
            suffix = WinSuffix;

            WinSuffix.gameObject.SetActive(true);
            Sequence winEffect = DOTween.Sequence();

            WinSuffix.rectTransform.localScale = Vector3.zero;

            // Both tweens start at 0.25s and run for 0.5s, growing the suffix to 1.2x while adding
            // a full turn around Y; Append then settles it back to 1x from 0.75s to 0.95s.
            winEffect.Insert(0.25f, WinSuffix.rectTransform.DOScale(Vector3.one * 1.2f, 0.5f).SetEase(Ease.OutCirc));
            winEffect.Insert(0.25f, WinSuffix.rectTransform.DOLocalRotate(new Vector3(0, -360, 0), 0.5f, RotateMode.LocalAxisAdd).SetEase(Ease.OutQuart));
            winEffect.Append(WinSuffix.rectTransform.DOScale(Vector3.one, 0.2f).SetEase(Ease.InCirc));
            
            yield return winEffect.WaitForCompletion();
        }
        else
        {
            letter = LossLetter;
            suffix = LossSuffix;

            LossSuffix.gameObject.SetActive(true);
            // The loss suffix starts at Z -1000 and bounces back to Z 0 over 0.5s.
            LossSuffix.rectTransform.localPosition = new Vector3(0, 0, -1000);

            yield return LossSuffix.rectTransform.DOLocalMoveZ(0, 0.5f).SetEase(Ease.OutBounce).WaitForCompletion();
        }

        Sequence letterEffect = DOTween.Sequence();

        Color suffixFadeColor = suffix.color;
        suffixFadeColor.a = 0;

        letterEffect.Insert(0.25f, letter.rectTransform.DOLocalMoveX(0, 0.5f));
        letterEffect.Insert(0.25f, DOTween.To(() => suffix.color, x => suffix.color = x, suffixFadeColor, 0.5f));

        yield return letterEffect.WaitForCompletion();
    }

    public override IEnumerator AnimateOut()
    {
        yield return null;
    }

    public static RegularSeasonGameEndCard CreateClone(Season.Match match)
    {
        var prefab = ObjMgr.InstantiateResource("Prefabs/DialogUI/Seasons/Misc/RegularSeasonGameCardGameEnd");
        var card = prefab.GetComponent<RegularSeasonGameEndCard>();
        // The cast throws if the match is not a RegularMatch.
        card._match = (Season.RegularMatch)match;
        card.Configure();

        return card;
    }

    Transform SeasonGameEndView.IEndCard.transform => base.transform;
    GameObject SeasonGameEndView.IEndCard.gameObject => base.gameObject;
}
