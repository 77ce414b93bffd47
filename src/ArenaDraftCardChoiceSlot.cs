/*
 * A slot holding one card offered in an arena draft. Configure either creates a condensed card
 * view through CardFactory or rebinds the slot's existing view of that kind. It then places the
 * view under the slot, hooks tap and drag events, and hides the view. EntranceAnimation and
 * RejectedAnimation spawn an effect and show or hide the view. A tap opens the full-card popup for
 * the card, and a drag start or end calls the OnBeginDrag and OnEndDrag delegates that the owner
 * supplies.
 */
using System;
using System.Collections;
using CoreExtensions;
using UnityEngine;
using UnityEngine.EventSystems;
using TC.CCGEngine.Models;
using OBDALIA.NBAEngine.Models;

public class ArenaDraftCardChoiceSlot : MonoBehaviour 
{
    protected PlayerCardUIController        _playerCardController;
    protected ActionCardUIController        _actionCardController;

    public Card                             CardData { get; protected set; }

    public GameObject                       EntranceEffectPrefab;
    public GameObject                       RejectedEffectPrefab;
    public Transform                        EffectContainer;

    public Action                           OnBeginDrag;
    public Action                           OnEndDrag;

    /// <summary>
    /// Picks the cached controller by the card's kind, not by CardData. It returns null when no
    /// controller of that kind exists yet, or when the card is neither a player card nor an action
    /// card.
    /// </summary>
    public ICardUIController UIControllerFor(Card card)
    {
        ICardUIController ret = null;
        if (card is PlayerCard)
        {
            ret = _playerCardController;
        }
        else if (card is ActionCard)
        {
            ret = _actionCardController;
        }
        return ret;
    }

    public void Configure(Card cardData)
    {
        // The first card of a kind creates that kind's controller. Later cards of the same kind
        // rebind it, so the slot keeps at most one player controller and one action controller.
        if(UIControllerFor(cardData) == null)
        {
            CardData = cardData;
            if (cardData is PlayerCard)
            {
                _playerCardController = CardFactory.Instance.CreatePlayerCard(cardData as PlayerCard, CardViewType.Condensed);
            }
            else if (cardData is ActionCard)
            {
                _actionCardController = CardFactory.Instance.CreateActionCard(cardData as ActionCard, CardViewType.Condensed);
            }
            else
            {
                Debug.LogError("Trying to create a full card view with a bad cardc. [" + cardData.Id + "]");
                return;
            }
        }
        else
        {
            CardData = cardData;
            if (CardData is PlayerCard)
            {
                _playerCardController.Bind(CardData as PlayerCard, CardViewType.Condensed);
            }
            else if(CardData is ActionCard)
            {
                _actionCardController.Bind(CardData as ActionCard , CardViewType.Condensed);
            }
            else
            {
                Debug.LogError("Trying to create a full card view with a bad cardc. [" + cardData.Id + "]");
                CardData = null;
                return;
            }
        }
        // Looks the controller up again because the branches above may have just created it.
        var cardView = UIControllerFor(cardData);
        if (cardView != null)
        {
            cardView.ViewTransform.SetParent(transform);
            cardView.ViewTransform.localPosition = Vector3.zero;
            cardView.ViewTransform.localScale = Vector3.one;
            cardView.ViewTransform.localEulerAngles = Vector3.zero;
            // Removing each handler before adding it leaves exactly one subscription, even when
            // Configure runs again on an existing controller.
            cardView.Events.SingleTap -= InternalOnSingleTap;
            cardView.Events.SingleTap += InternalOnSingleTap;
            cardView.Events.DraggingStarts -= InternalOnBeginDrag;
            cardView.Events.DraggingStarts += InternalOnBeginDrag;
            cardView.Events.DraggingStops -= InternalOnEndDrag;
            cardView.Events.DraggingStops += InternalOnEndDrag;
            

            // Stays hidden until EntranceAnimation shows it.
            cardView.ViewTransform.gameObject.SetActive(false);
        }
    }

    public IEnumerator EntranceAnimation()
    {
        GenerateEffect(EntranceEffectPrefab);
        // Needs a successful Configure first. With a null or unsupported CardData the lookup
        // returns null and this line throws.
        UIControllerFor(CardData).ViewTransform.gameObject.SetActive(true);
        yield return null;
    }

    public IEnumerator RejectedAnimation()
    {
        GenerateEffect(RejectedEffectPrefab);
        UIControllerFor(CardData).ViewTransform.gameObject.SetActive(false);
        yield return null;
    }

    public void InternalOnSingleTap(EventHandler handler, PointerEventData data)
    {
        OBDALIA.ObjectRegistry.Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);

        // Identifies the card by Id alone, with no instance, and hides the market controls, so the
        // popup only views the card.
        var viewInput = new MarketFullCardViewInput()
        {
            CardId = CardData.Id,
            CardInstanceId = null,
            HideMarketControls = true,
        };

        PopupManager.Instance.Display<MarketFullCardViewInput, MarketFullCardView.Output>(PopupManagerViews.MARKET_FULL_CARD_VIEW, viewInput);
    }

    public void InternalOnBeginDrag(EventHandler handler, PointerEventData data)
    {
        OBDALIA.ObjectRegistry.Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BUTTONCLICK);
        // Called without a null check, so the owner must assign OnBeginDrag before the card can be
        // dragged.
        OnBeginDrag();
    }

    public void InternalOnEndDrag(EventHandler handler, PointerEventData data)
    {
        OnEndDrag();
    }

    protected void GenerateEffect(GameObject prefab)
    {
        // Deletes earlier effects so that only the new effect remains under the container.
        foreach (Transform c in EffectContainer)
            Destroy(c.gameObject);

        GameObject effect = prefab.Instantiate(true);
        effect.transform.SetParent(EffectContainer);
        effect.transform.localPosition = Vector3.zero;
        effect.transform.localEulerAngles = Vector3.zero;
        effect.transform.localScale = Vector3.one;
    }
}
