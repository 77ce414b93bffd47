/*
 * Shows a catalog player card, rather than an owned instance, in a deck manager page slot. The
 * deck service is injected from the object registry on Awake. Init keeps, replaces, destroys or
 * skips the condensed card view depending on the configured card; blank and logo cards leave the
 * slot with no view. Counts are requested with the instance flag off, and drag follows the count.
 * On tap, the slot searches the player's card instances for one of the same card and passes that
 * instance's id to the deck pages, or null when none matches.
 */
using UnityEngine;
using System;
using OBDALIA.NBAEngine.Models;
using CCGKit;
using CCGKit.NBAEngine;
using OBDALIA.ObjectRegistry;

public class PlayerCardPageSlot : DeckManagerPageSlot<CardUIController<PlayerCard, PlayerCardView, IPlayerCardData>, PlayerCard, PlayerCardView, IPlayerCardData>, IObjectRegistryClient
{
    /// <summary>
    /// InjectObjectRegistryDependencies fills this in Awake; OnSingleTap needs it to list card
    /// instances.
    /// </summary>
    [ObjectRegistryDependency]
    protected IDeckService _deckService;

    public void Awake()
    {
        this.InjectObjectRegistryDependencies();
    }

    public override void Init(DeckPageSlotConfig config)
    {
        if (_cardController != null && config.CardData != null)
        {
            // Blank and logo cards show no card view, so the reference is cleared instead of
            // rebound.
            if (config.CardData is PlayerBlankCard || config.CardData is PlayerLogoCard)
            {
                _cardController = null;
            }
            else
            {
                _cardController.Rebind(config.CardData as PlayerCard);
            }
        }
        else if (_cardController != null)
        {
            // No new data: the old view is destroyed before the reference is cleared.
            _cardController.Destroy();
            _cardController = null;
        }
        else if (config.CardData is PlayerBlankCard || config.CardData is PlayerLogoCard)
        {
            _cardController = null;
        }
        else if (config.CardData != null)
        {
            _cardController = CardFactory.Instance.CreatePlayerCard(config.CardData as PlayerCard, CardViewType.Condensed);
        }
        else
        {
            _cardController = null;
        }
        
        if (_cardController != null)
        {
            _cardController.View.UpdateRarityGlow();
        }
        
        base.Init(config);
    }

    public override void ShowNewUI(bool value)
    {
        if (_cardController != null && _cardController.View.NewTextUI != null)
        { 
            _cardController.View.NewTextUI.SetActive(value);
        }
    }

    protected override void AddClonedCard()
    {
        PlayerCardUIController card = CardFactory.Instance.CreatePlayerCard(_cardController.CardData, CardViewType.Condensed);
        // Clones made from this slot cannot be dragged, unlike those from the instance slot.
        card.Events.DragEnabled = false;

        AddController(card, _config.CardScale);
    }

    public override void UpdateCardCount()
    {
        if (_cardController == null)
        {
            SetCardCount(0);
        }
        else
        {
            // False asks for the count without the instance flag. For example, a count of 3 shows
            // 3 and enables drag, while 0 disables it.
            _cardCount = _deckPages.GetCountForCard(_cardController.CardData, false);
            SetCardCount(_cardCount);
            EnableDragForControllers(_cardCount > 0);
        }
    }

    public IPlayerCardData GetCardData()
    {
        if (HasCard())
        {
            var controller = GetControllers()[0] as PlayerCardUIController;
            return controller.CardData;
        }

        return null;
    }

    public override void OnSingleTap(EventHandler handler, UnityEngine.EventSystems.PointerEventData data)
    {
        base.OnSingleTap(handler, data);

        // With no card data there is nothing to report, so the tap stops after the base handling.
        if (_cardController.CardData == null)
        {
            return;
        }
        // Here CardData.Id is the card's own id, which is compared with each instance's Card.Id.
        var cardId = _cardController.CardData.Id;
        var cardInstances = _deckService.GetPlayerCardInstances();

        // The first matching instance wins, so when several instances share the card, the first
        // one listed is sent.
        foreach (var cardInstance in cardInstances)
        {
            if (cardId == cardInstance.Card.Id)
            {
                var instanceId = cardInstance.Id;
                _config.DeckPages.OnSingleTap(cardId, instanceId);
                return;
            }
        }

        // No instance matches, so the tap reports the card with a null instance id.
        _config.DeckPages.OnSingleTap(cardId, null);
    }
}
