/*
 * Shows one owned player card instance in a deck manager page slot, using a condensed card view
 * that Init rebinds, destroys or creates to match the slot's config. ShowNewUI, AddClonedCard and
 * OnSingleTap expect Init to have set _cardController first. Card counts come from the deck pages
 * with the instance flag on, and drag is enabled only while that count is above zero. Taps pass
 * both the shared card id and the instance id on to the deck pages.
 */
using UnityEngine;
using System;
using OBDALIA.NBAEngine.Models;
using CCGKit;
using CCGKit.NBAEngine;

public class PlayerCardInstancePageSlot : DeckManagerPageSlot<CardUIController<PlayerCardInstance, PlayerCardView, IPlayerCardData>, PlayerCardInstance, PlayerCardView, IPlayerCardData>
{
    public override void Init(DeckPageSlotConfig config)
    {        
        // A controller that already exists is reused when new data arrives and destroyed when
        // there is none; a new one is created only when the slot had none.
        if (_cardController != null && config.CardData != null)
        {
            _cardController.Rebind(config.CardData as PlayerCardInstance);
        }
        else if (_cardController != null)
        {
            _cardController.Destroy();
            _cardController = null;
        }
        else if (config.CardData != null)
        {
            _cardController = CardFactory.Instance.CreatePlayerCard(config.CardData as PlayerCardInstance, CardViewType.Condensed);
        }
        else 
        {
            _cardController = null;
        }
        
        if (_cardController != null)
        {
            _cardController.View.UpdateRarityGlow();
        }
        
        // Called last, once _cardController matches config.CardData.
        base.Init(config);
    }

    public override void ShowNewUI(bool value )
    {
        _cardController.View.NewTextUI.SetActive(value);
    }

    protected override void AddClonedCard()
    {
        PlayerCardInstanceUIController card = CardFactory.Instance.CreatePlayerCard(_cardController.CardData, CardViewType.Condensed);
        // Clones made from an instance slot can be dragged, while PlayerCardPageSlot clones
        // cannot.
        card.Events.DragEnabled = true;

        AddController(card, _config.CardScale);
    }

    public IPlayerCardData GetCardData()
    {
        if (HasCard())
        {
            // Reads the card data from the first controller the slot holds.
            var controller = GetControllers()[0] as PlayerCardInstanceUIController;
            return controller.CardData;
        }

        return null;
    }

    public override void UpdateCardCount()
    {
        if (_cardController == null)
        {
            SetCardCount(0);
        }
        else
        {
            // Passes true here and false in PlayerCardPageSlot; a count of 0 turns drag off for
            // every controller in the slot.
            _cardCount = _deckPages.GetCountForCard(_cardController.CardData, true);
            SetCardCount(_cardCount);
            EnableDragForControllers(_cardCount > 0);             
        }
    }

    public override void OnSingleTap(EventHandler handler, UnityEngine.EventSystems.PointerEventData data)
    {        
        base.OnSingleTap(handler, data);

        // Card.Id is the shared card's id and CardData.Id is this instance's own id; both go to
        // the deck pages.
        var cardId = _cardController.CardData.Card.Id;
        var instanceId = _cardController.CardData.Id;

        _config.DeckPages.OnSingleTap(cardId, instanceId);
    }

    public override void OnDraggingStarts(EventHandler handler, UnityEngine.EventSystems.PointerEventData data) 
    {        
        base.OnDraggingStarts(handler, data);

        // Once a drag starts, the rarity glow is hidden on every other controller in the slot,
        // leaving the slot's own card glowing.
        if (_controllers != null)
        {
            foreach(var controller in _controllers)
            {
                if (controller != null && 
                    controller != _cardController && 
                    controller.View.RarityGlowUI != null)
                {
                    controller.View.RarityGlowUI.SetActive(false);
                }
            }
        }
    }
}
