/*
 * Presents the result of a finished season match. Configure picks the playoff or regular panel by
 * match type, creates the matching end card as a child of that panel, and hides everything.
 * AnimateIn can then pop the panel in, fade in the instructions and run the card's own animation.
 * The view closes on any click, and AnimateOut slides the panel and instructions off to the left.
 */
using DG.Tweening;
using static Season;
using System.Collections;
using TMPro;
using UnityEngine;

public class SeasonGameEndView : BaseView<Season.Match, bool>
{
    public interface IEndCard
    {
        Transform transform { get; }
        GameObject gameObject { get; }
        IEnumerator AnimateIn();
        IEnumerator AnimateOut();
    }

    public RectTransform RegularSeasonPanel;
    public RectTransform PlayoffSeasonPanel;

    public TextMeshProUGUI Instructions;

    protected RectTransform _panel;
    protected IEndCard _gameCard;

    public override void Configure(Season.Match data)
    {
        // The switch reads _data rather than the parameter, so base.Configure has to run first.
        base.Configure(data);
        ClickAnywhereToClose = true;

        float yPosition = 0;

        switch (_data.Type)
        {
            case ModeType.PLAYOFF:
                _panel = PlayoffSeasonPanel;
                _gameCard = PlayoffSeasonGameEndCard.CreateClone(_data);
                yPosition = 20;
                break;
            // Regular matches and any unlisted type both use the regular panel, with the card 20
            // units below centre; playoff cards sit 20 units above centre.
            case ModeType.REGULAR:
            default:
                _panel = RegularSeasonPanel;
                _gameCard = RegularSeasonGameEndCard.CreateClone(_data);
                yPosition = -20;
                break;
        }

        // Both panels are hidden here, and AnimateIn activates only the chosen one.
        RegularSeasonPanel.gameObject.SetActive(false);
        PlayoffSeasonPanel.gameObject.SetActive(false);

        _panel.localScale = Vector3.zero;

        _gameCard.transform.SetParent(_panel);
        _gameCard.transform.localPosition = new Vector2(0, yPosition);
        _gameCard.transform.localScale = Vector3.one;
        _gameCard.gameObject.SetActive(false);

        Instructions.color = new Color(Instructions.color.r, Instructions.color.g, Instructions.color.b, 0);
    }

    public override IEnumerator AnimateIn()
    {
        _panel.gameObject.SetActive(true);

        yield return new WaitForSeconds(0.25f);
        
        // Show background and game card coming up
        Tween fadeScaleIn = _panel.DOScale(Vector3.one, 0.5f).SetEase(Ease.OutBack);
        yield return fadeScaleIn.WaitForCompletion();
        Color targetFont = Instructions.color;
        targetFont.a = 1;
        // The instructions fade is not awaited, so the card animation starts alongside it.
        DOTween.To(() => Instructions.color, x => Instructions.color = x, targetFont, 0.5f);

        _gameCard.gameObject.SetActive(true);

        yield return StartCoroutine(_gameCard.AnimateIn());
    }

    public override IEnumerator AnimateOut()
    {
        Instructions.rectTransform.DOLocalMoveX(-800, 0.5f).SetEase(Ease.InCirc);

        yield return _panel.DOLocalMoveX(-800, 0.5f).SetEase(Ease.InCirc).WaitForCompletion();

        yield return new WaitForSeconds(0.25f);
    }

    public override void OnDisplay(bool firstAppearance)
    {
        return;
    }

    public override void WillDestroy()
    {
        return;
    }
}
