/*
 * Shows one owned action card instance as a condensed card in a deck manager page slot, and
 * reuses, creates or destroys its card controller as the slot gets new data. Init settles the
 * controller before it hands the config to the base slot. UpdateCardCount, AddClonedCard and
 * OnSingleTap all read that controller afterwards. A tap reports both the card's Id and the
 * instance's Id to the page manager.
 */
using UnityEngine.EventSystems;
using OBDALIA.MELTANIAEngine.Models;
using OBDALIA.NBAEngine.Models;

public class ActionCardInstancePageSlot :
    DeckManagerPageSlot<CardUIController<ActionCardInstance, ActionCardView, IActionCardData>, ActionCardInstance, ActionCardView, IActionCardData>
{
  public override void Init(DeckPageSlotConfig config)
  {
    // There are four cases. An existing controller with data is rebound in place, and an existing
    // controller without data is destroyed. Data without a controller gets a new condensed
    // controller, and with neither the slot is left empty. The `as` cast gives null when the data
    // is not an ActionCardInstance.
    if (this._cardController != null && config.CardData != null)
    {
      this._cardController.Rebind(config.CardData as ActionCardInstance);
    }
    else if (this._cardController != null)
    {
      this._cardController.Destroy();
      this._cardController = null;
    }
    else if (config.CardData != null)
    {
      this._cardController = CardFactory.Instance.CreateActionCard(
          config.CardData as ActionCardInstance, CardViewType.Condensed);
    }
    else
    {
      this._cardController = null;
    }

    // Called last so the base slot sees the controller chosen above.
    base.Init(config);
  }

  public override void ShowNewUI(bool value)
  {
    _cardController.View.NewTextUI.SetActive(value);
  }

  protected override void AddClonedCard()
  {
    // Builds a separate draggable condensed controller from the same data, so the copy can be
    // moved while the slot keeps its own.
    ActionCardInstanceUIController cardCopy =
        CardFactory.Instance.CreateActionCard(this._cardController.CardData,
                                              CardViewType.Condensed);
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

    // Passes true to GetCountForCard, while ActionCardPageSlot passes false for plain action
    // cards.
    this._cardCount = this._deckPages.GetCountForCard(this._cardController.CardData, true);
    
    
    this.SetCardCount(_cardCount);
    // Drag is enabled here whatever the count, unlike ActionCardPageSlot, which enables it only
    // when the count is above zero.
    this.EnableDragForControllers(true);
  }

  public ActionCardInstance GetCardInstance()
  {
    if (HasCard())
    {
      // Reads the first controller in the slot's list, not _cardController, and returns null when
      // the slot has no card.
      var cardController = this.GetControllers()[0] as ActionCardInstanceUIController;
      return cardController.CardData;
    }
    return null;
  }

  public override void OnSingleTap(EventHandler handler, PointerEventData data)
  {
    base.OnSingleTap(handler, data);

    var cardData = this._cardController.CardData;
    this._config.DeckPages.OnSingleTap(cardData.Card.Id, cardData.Id);
  }
}
