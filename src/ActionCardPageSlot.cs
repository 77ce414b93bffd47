/*
 * Shows a catalogue action card, as opposed to an owned instance, in a deck manager page slot.
 * Awake pulls the deck service from the object registry. Init then binds, creates or destroys the
 * condensed card controller before calling the base Init, and the count, clone and tap methods
 * read that controller afterwards. On a tap the slot looks for an owned instance of the card, so
 * the page manager gets an instance Id when one exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using OBDALIA.MELTANIAEngine.Models;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using TC.CCGEngine.Models;

public class ActionCardPageSlot :
    DeckManagerPageSlot<CardUIController<ActionCard, ActionCardView, IActionCardData>, ActionCard, ActionCardView, IActionCardData>, IObjectRegistryClient
{
	[ObjectRegistryDependency] protected IDeckService _deckService;
  
  public void Awake()
	{
		// Fills the [ObjectRegistryDependency] field _deckService, which OnSingleTap uses; without
		// this call the field stays null.
		this.InjectObjectRegistryDependencies();
	}
  
  public override void Init(DeckPageSlotConfig config)
  {
    // Same four-way choice as ActionCardInstancePageSlot.Init, but it casts to ActionCard instead.
    if (this._cardController != null && config.CardData != null)
    {
      this._cardController.Rebind(config.CardData as ActionCard);
    }
    else if (this._cardController != null)
    {
      this._cardController.Destroy();
      this._cardController = null;
    }
    else if (config.CardData != null)
    {
      this._cardController = CardFactory.Instance.CreateActionCard(
          config.CardData as ActionCard, CardViewType.Condensed);
    }
    else
    {
      this._cardController = null;
    }

    base.Init(config);
  }

  public override void ShowNewUI(bool value)
  {
    _cardController.View.NewTextUI.SetActive(value);
  }

  protected override void AddClonedCard()
  {
    // Builds a new draggable condensed copy from the slot's card data and adds it at the
    // configured card scale.
    ActionCardUIController cardCopy = CardFactory.Instance.
      CreateActionCard(this._cardController.CardData, CardViewType.Condensed);
    cardCopy.Events.DragEnabled = true;
    base.AddController(cardCopy, this._config.CardScale);
  }

  public override void UpdateCardCount()
  {
    if (this._cardController == null)
    {
      this.SetCardCount(0);
      return;
    }

    this._cardCount = this._deckPages.GetCountForCard(this._cardController.CardData, false);
    
    this.SetCardCount(_cardCount);
    // Drag follows the count: 0 disables drag on the slot's controllers, and 1 or more enables it.
    this.EnableDragForControllers(_cardCount > 0);
  }

  public ActionCard GetCardInstance()
  {
    if (HasCard())
    {
      var cardController = this.GetControllers()[0] as ActionCardUIController;
      return cardController.CardData;
    }
    return null;
  }

  public override void OnSingleTap(EventHandler handler, PointerEventData data)
  {
    base.OnSingleTap(handler, data);

    var cardData = this._cardController.CardData;
    // A linear search finds the first owned instance whose Card.Id matches this card's Id, and
    // only that first match is reported. If none matches, null is passed as the instance Id.
    var actionInstances = _deckService.GetActionCardInstances();
    foreach (var instance in actionInstances)
    {
      if (cardData.Id == instance.Card.Id)
      {
        this._config.DeckPages.OnSingleTap(cardData.Id, instance.Id);
        return;
      }
    }
    this._config.DeckPages.OnSingleTap(cardData.Id, null);
  }
}
