/*
 * Holds one drafted card in a deck slot. Configure replaces any existing view with a new player or
 * action card view from the card factory, sizes it to fit the slot and subscribes to its single
 * tap. Views created with instant false stay hidden until EntranceAnimation plays its effect and
 * reveals them half a second later. Tapping the card opens the full card popup for it with market
 * controls hidden.
 */
using System.Collections;
using System.Collections.Generic;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using UnityEngine;
using UnityEngine.EventSystems;

public class ArenaDraftDeckSlot : MonoBehaviour
{
    public Card CardData;
    public ICardUIController UIController;
    public ParticleSystem EntranceEffect;
    public Transform CardContainer;

    public void Configure(Card cardData, bool instant)
    {
        // Earlier views are destroyed first, so calling Configure again replaces the view instead
        // of stacking one; passing null just empties the slot and clears CardData.
        foreach (Transform child in CardContainer)
        {
            Destroy(child.gameObject);
        }

        CardData = cardData;
        if (cardData != null)
        {
            if (cardData is PlayerCard)
            {
                UIController = CardFactory.Instance.CreatePlayerCard((PlayerCard)cardData, CardViewType.DeckSlot, CardContainer, default(Vector3), ViewDynamics.CardFacing.Up);
            }
            else if (cardData is ActionCard)
            {
                UIController = CardFactory.Instance.CreateActionCard((ActionCard)cardData, CardViewType.DeckSlot, CardContainer, default(Vector3), ViewDynamics.CardFacing.Up);
            }
            else
            {
                // CardData is already set at this point, so the slot counts as occupied even
                // though no view was built.
                Debug.LogError("Trying to create a full card view with a bad cardc. [" + cardData.Id + "]");
                return;
            }
            UIController.ViewTransform.localScale = Vector3.one;
            UIController.StretchHorizontally();
            UIController.ViewTransform.localEulerAngles = Vector3.zero;
            UIController.SetViewHeight(53.5f);
            if (cardData is PlayerCard)
            {
                var match = UIController as PlayerCardUIController;
                ((DeckSlotPlayerCardView)match.View).ScaleDiamondStatsToHeight();
            }
            else if (cardData is ActionCard)
            {
                var match = UIController as ActionCardUIController;
                ((DeckSlotActionCardView)match.View).ScaleDiamondStatsToHeight();
            }

            // Removing before adding keeps a single subscription if the same controller is
            // configured twice.
            UIController.Events.SingleTap -= OnSingleTap;
            UIController.Events.SingleTap += OnSingleTap;
            // instant true shows the view now; false keeps it hidden for EntranceAnimation.
            UIController.ViewTransform.gameObject.SetActive(instant);
        }
    }

    public IEnumerator EntranceAnimation()
    {
        EntranceEffect.Play(true);
        Registry.Find<AudioManager>().PlaySound(AudioSourceEnum.BALLTRAIL);
        // The view appears 0.5 s after the effect starts.
        yield return new WaitForSeconds(.5f);
        UIController.ViewTransform.gameObject.SetActive(true);
    }

	public void OnSingleTap(EventHandler handler, PointerEventData data)
	{
        MarketFullCardViewInput viewInput = new MarketFullCardViewInput()
        {
            CardId = CardData.Id,
            CardInstanceId = null,
            HideMarketControls = true
        };

        PopupManager.Instance.Display<MarketFullCardViewInput, MarketFullCardView.Output>(PopupManagerViews.MARKET_FULL_CARD_VIEW, viewInput);
    }
}
