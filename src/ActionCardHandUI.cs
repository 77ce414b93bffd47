/*
 * Slides a row of action-card widgets into and out of view for the local player and fills them
 * with the hand's cards that match the player's current play type. Bind copies the matching cards
 * into the Cards slots. Show and Hide move the panel by tweening its anchored Y position, and the
 * enable and disable calls pass through to every slot. Awake must cache the RectTransform before
 * any Show or Hide runs. SelectionUpdated keeps only the tapped card's glow raised.
 */
using System.Linq;
using DG.Tweening;
using TC;
using OBDALIA.NBAEngine.Models;
using UnityEngine;
using UnityEngine.UI;

public class ActionCardHandUI : MonoBehaviour
{
    #region Framework Methods

    protected void Awake()
    {
        _rt = GetComponent<RectTransform>();
    }

    protected void Start()
    {
        // Hiding without animation at start puts the panel straight at Y -500, inactive, with
        // every card covered.
        Hide(false);
    }
    
    protected void OnEnable()
    {
        // ShowHide deactivates this GameObject when hidden, which triggers OnDisable, so this
        // listener is only registered while the panel is active.
        Messenger.AddListener<UserGameController>("LocalPlayerReady", OnLocalPlayerReady);
    }

    protected void OnDisable()
    {
        Messenger.RemoveListener<UserGameController>("LocalPlayerReady", OnLocalPlayerReady);
    }

    #endregion

    #region Helper Methods

    public void Bind()
    {
        var player = StateHandler.Instance.GetLocalPlayer();
        var localPlayType = StateHandler.Instance.GetPlayTypeForPlayer(player);
        var cards =
            player.ActionHand.Items.Where(x => x.PlayType == localPlayType)
                  .ToList();

        // With no matching cards the panel hides and the slots keep whatever they were bound to
        // before.
        if (cards.Count == 0)
        {
            Hide();
            return;
        }

        if (cards.Count > 3)
        {
            Debug.LogWarning("There are more than 3 action cards in the local player's hand. Only showing the first 3.");
        }

        // Every slot is switched off first, so no slot shows a card from an earlier Bind; for
        // example, two cards and three slots leave the third slot hidden.
        foreach(var card in Cards)
        {
            card.gameObject.SetActive(false);
        }

        // This caps the count at the number of slots, so five matching cards with three slots bind
        // only the first three.
        var num = Mathf.Min(Cards.Length, cards.Count);

        for(var i = 0; i < num; i++)
        {
            Cards[i].Bind(cards[i]);
            Cards[i].gameObject.SetActive(true);
        }
    }

    public void Show(bool animate = true)
    {
        var localPlayer = StateHandler.Instance.GetLocalPlayer();
        // Visibility depends on GetPlayableActionCards, not on the play-type filter that Bind uses
        // to fill the slots.
        var cards = StateHandler.Instance.GetPlayableActionCards(localPlayer);
        var count = cards.Count();

        if (count == 0)
        {
            // No action cards available to use.
            // Do not show.
            return;
        }

        // The panel comes in with its cards covered, and EnableCards is the call that uncovers
        // them.
        DisableCards(false);
        ShowHide(true, animate);
    }

    public void Hide(bool animate = true)
    {
        DisableCards(animate);
        ShowHide(false, animate);
    }

    public void EnableCards(bool animate = true)
    {
        foreach (var card in Cards)
        {
            card.Enable(animate);
        }
    }

    public void DisableCards(bool animate = true)
    {
        foreach (var card in Cards)
        {
            card.Disable(animate);
        }
    }

    public void SelectionUpdated(Toggle toggle)
    {
        // This finds the ActionCardUI that owns the toggle, so only that card gets true and every
        // other card drops its glow.
        var clickStatus = toggle.gameObject.GetComponentInParent<ActionCardUI>();
        foreach (var card in Cards)
        {
            card.ToggleVisualization(card == clickStatus);
        }
    }

    private void ShowHide(bool show, bool animate = true)
    {
        // deselect toggles
        if(!show)
            ToggleGroup.SetAllTogglesOff();
        else
            gameObject.SetActive(true);

        // The target Y is -15 when shown and -500 when hidden.
        var pos = show ? _rt.anchoredPosition3D.SetY(-15) : _rt.anchoredPosition3D.SetY(-500);

        if (animate)
        {
            // Deactivation waits for the tween to finish so the slide-out stays visible. When
            // showing, the object was already activated above.
            DOTween.To(() => { return _rt.anchoredPosition3D; }, x => { _rt.anchoredPosition3D = x; }, pos, 0.5f)
                   .OnComplete(() =>
                   {
                       gameObject.SetActive(show);
                   });
        }
        else
        {
            _rt.anchoredPosition3D = pos;
            gameObject.SetActive(show);
        }
    }

    /// <summary>
    /// Fires when local player is ready to process incoming events (e.g. TurnStarted).
    /// </summary>
    /// <param name="controller">UserGameController instance</param>
    private void OnLocalPlayerReady(UserGameController controller)
    {
        // Every card is covered as soon as the local player is ready, before any turn events
        // arrive.
        DisableCards();
    }

    #endregion

    #region Fields

    /// <summary>
    /// The action cards.
    /// </summary>
    public ActionCardUI[] Cards;

    /// <summary>
    /// The toggle group for all action cards.
    /// </summary>
    public ToggleGroupEx ToggleGroup;

    #endregion

    #region Backing Fields

    /// <summary>
    /// Cached RectTransform.
    /// </summary>
    private RectTransform _rt;

    #endregion
}
