/*
 * Base class for season game cards. Create picks the regular or playoff subclass by match type,
 * lets its CreateClone store the data, calls Configure and leaves the card hidden with CanvasGroup
 * alpha 0. Display shows the card at once, while AnimateIn and AnimateOut fade the alpha to 1 or 0
 * over 0.25 s.
 */
using DG.Tweening;

using System.Collections;

using TC.SeasonPacks;

public abstract class SeasonGameCard : UnityEngine.MonoBehaviour
{
    // Members
    protected UnityEngine.CanvasGroup _canvasGroup;

    // Main Methods
    protected abstract void Configure();

    // Factory Methods:
    public static SeasonGameCard Create(int gameIndex, Season.Match match)
    {
        // Create A Reference Object
        SeasonGameCard card = null;
        // Create a Game Card By Match
        switch (match.Type)
        {
            case Season.ModeType.REGULAR:
                card = RegularSeasonGameCard.CreateClone(gameIndex, match);
                break;
            case Season.ModeType.PLAYOFF:
                card = PlayoffSeasonGameCard.CreateClone(gameIndex, match);
                break;
        }
        // Perform Configurations
        card.Configure();
        // The CanvasGroup is stored only after Configure, and alpha 0 keeps the card invisible
        // until Display or AnimateIn.
        card._canvasGroup = card.gameObject.GetComponent<UnityEngine.CanvasGroup>();
        card._canvasGroup.alpha = 0.0F;
        // Return
        return card;
    }

    // Animation Methods:
    public virtual void Display()
    {
        this._canvasGroup.alpha = 1.0F;
    }

    public virtual IEnumerator AnimateIn()
    {
        // The CanvasGroup is looked up again here instead of using the stored _canvasGroup.
        UnityEngine.CanvasGroup cg = this.GetComponent<UnityEngine.CanvasGroup>();
        Tween fadeIn = cg.DOFade(1.0F, 0.25F);
        yield return fadeIn.WaitForCompletion();
    }

    public virtual IEnumerator AnimateOut()
    {
        UnityEngine.CanvasGroup cg = this.GetComponent<UnityEngine.CanvasGroup>();
        Tween fadeOut = cg.DOFade(0.0F, 0.25F);
        yield return fadeOut.WaitForCompletion();
    }
}
