/*
 * Runs the card-picking stage. Once a deck constructor found in the object registry reports ready,
 * it shows the offered cards in slots. Each tap on one adds that card to the player or action deck
 * and asks the constructor for the next set. Both decks are rebuilt as lists of slim deck-slot
 * views after every pick, and a toggle button switches which list is visible. When the constructor
 * returns no choices, control passes to ArenaPrototype.Instance to show the results.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using OBDALIA.NBAEngine.Models;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using OBDALIA.ObjectRegistry;

public class ArenaProtoChoiceController : MonoBehaviour
{
    public GameObject View2DElements;
    public GameObject View3DElements;

    /// <summary>
    /// Slot i receives choice i, so there must be at least as many slots as the constructor offers
    /// cards.
    /// </summary>
    public List<ArenaProtoCardChoiceSlot> CardChoiceSlots;
	public Transform PlayerDeckSlotContainer;
    public Transform ActionDeckSlotContainer;

    protected IArenaProtoDeckConstructor _deckConstructor;
    /// <summary>
    /// Recreated empty on each Show, so a new construction starts with no cards; ArenaPrototype
    /// reads both lists for its results screen.
    /// </summary>
    [HideInInspector] public List<PlayerCard> PlayerDeck;
    [HideInInspector] public List<ActionCard> ActionDeck;

    public TextMeshProUGUI DeckTitle;
    public TextMeshProUGUI DeckToggleText;
    public Button DeckToggle;
    [HideInInspector] public bool Done;

    public void Show(string deckConstructorPartition)
    {
        StartCoroutine(ShowCo(deckConstructorPartition));
    }

    public void Hide()
    {
        View2DElements.SetActive(false);
        View3DElements.SetActive(false);
    }

    /// <summary>
    /// The decks are reset and the toggle wired before waiting, so the first offer is computed
    /// against empty decks. The loop yields one frame at a time until the constructor is ready; if
    /// it already is, nothing yields and the views turn on within the same call.
    /// </summary>
    protected IEnumerator ShowCo(string deckConstructorPartition)
    {
        _deckConstructor = Registry.Find<IArenaProtoDeckConstructor>(deckConstructorPartition);
        PlayerDeck = new List<PlayerCard>();
        ActionDeck = new List<ActionCard>();

        DeckToggle.onClick.RemoveAllListeners();
        DeckToggle.onClick.AddListener(OnToggleDeckView);

        while (!_deckConstructor.IsReady)
        {
            yield return null;
        }

        View2DElements.SetActive(true);
        View3DElements.SetActive(true);

        PresentChoices();
        UpdateDeckView();
        ShowPlayerDeck();
    }

    protected void PresentChoices()
    {
        ClearChoiceSet();

        // The constructor sees both decks, so each offer depends on what has been picked so far; a
        // null or empty result is treated as the end of construction.
        Card[] choices = _deckConstructor.NextChoicesFor(PlayerDeck, ActionDeck);
        if (choices != null && choices.Length > 0)
        {
            ConfigureChoiceSet(choices);
        }
        else
        {
            ArenaPrototype.Instance.ShowResults();
            Debug.LogWarning("No valid choices presented");
        }
    }

    protected void OnToggleDeckView()
    {
        // The player container's active state doubles as the toggle state, so no separate flag is
        // kept.
        if (PlayerDeckSlotContainer.gameObject.activeSelf)
        {
            ShowActionDeck();
        }
        else
        {
            ShowPlayerDeck();
        }
    }

    protected void ShowPlayerDeck()
    {
        ActionDeckSlotContainer.gameObject.SetActive(false);
        PlayerDeckSlotContainer.gameObject.SetActive(true);

        // The title shows the count over a fixed size, e.g. three player cards read "3/10".
        DeckTitle.text = PlayerDeck.Count.ToString() + "/10";
        DeckToggleText.text = "Show Action Deck";
    }

    protected void ShowActionDeck()
    {
        ActionDeckSlotContainer.gameObject.SetActive(true);
        PlayerDeckSlotContainer.gameObject.SetActive(false);

        DeckTitle.text = ActionDeck.Count.ToString() + "/12";
        DeckToggleText.text = "Show Player Deck";
    }

    /// <summary>
    /// Rebuilds both lists from scratch: old slot views are destroyed and one view per card is
    /// created in deck order, 50 tall with a matching minimum height so the layout keeps each row
    /// at that size.
    /// </summary>
    protected void UpdateDeckView()
    {
        foreach (Transform child in PlayerDeckSlotContainer)
        {
            Destroy(child.gameObject);
        }

        foreach (Transform child in ActionDeckSlotContainer)
        {
            Destroy(child.gameObject);
        }

        foreach (PlayerCard cardData in PlayerDeck)
        {
            PlayerCardUIController cardController = CardFactory.Instance.CreatePlayerCard(cardData, CardViewType.DeckSlot, PlayerDeckSlotContainer);
            cardController.SetScale(Vector3.one);
            cardController.StretchHorizontally();
            cardController.ViewTransform.localEulerAngles = Vector3.zero;
            cardController.SetViewHeight(50);
            ((DeckSlotPlayerCardView)cardController.View).ScaleDiamondStatsToHeight();

            LayoutElement layoutElement = cardController.ViewTransform.GetComponent<LayoutElement>();
            layoutElement.minHeight = 50;
        }

        foreach(ActionCard cardData in ActionDeck)
        {
            ActionCardUIController cardController = CardFactory.Instance.CreateActionCard(cardData, CardViewType.DeckSlot, ActionDeckSlotContainer);
            cardController.SetScale(Vector3.one);
            cardController.StretchHorizontally();
            cardController.ViewTransform.localEulerAngles = Vector3.zero;
            cardController.SetViewHeight(50);
            ((DeckSlotActionCardView)cardController.View).ScaleDiamondStatsToHeight();

            LayoutElement layoutElement = cardController.ViewTransform.GetComponent<LayoutElement>();
            layoutElement.minHeight = 50;
        }
    }

    /// <summary>
    /// Removes the card views placed in each slot; the slots and their CardData stay until the next
    /// ConfigureChoiceSet overwrites them.
    /// </summary>
    protected void ClearChoiceSet()
    {
        foreach (ArenaProtoCardChoiceSlot slot in CardChoiceSlots)
        {
            foreach (Transform child in slot.transform)
            {
                Destroy(child.gameObject);
            }
        }
    }

    protected void ConfigureChoiceSet(Card[] choices)
    {
        // An offer of fewer than three cards is dropped, leaving the slots empty.
        if (choices == null || choices.Length < 3)
        {
            Debug.LogError("Didn't get 3 choices. Not displaying them. [" + (choices == null) + "] [" + choices.Length + "]");
            return;
        }

        for (int x = 0; x < choices.Length; x++)
        {
            ArenaProtoCardChoiceSlot choiceSlot = CardChoiceSlots[x];
            choiceSlot.CardData = choices[x];
            choiceSlot.UIContorller = CreateCardController(choiceSlot.CardData, choiceSlot.transform);
            // Removing before adding keeps a single OnSingleTap subscription on this controller's
            // events.
            choiceSlot.UIContorller.Events.SingleTap -= OnSingleTap;
            choiceSlot.UIContorller.Events.SingleTap += OnSingleTap;
        }
    }

    /// <summary>
    /// Picks the factory call by the card's runtime type and builds a full view inside the slot;
    /// any other Card subtype logs an error and yields null. Scale and rotation are reset so the
    /// view sits square in the slot.
    /// </summary>
    protected ICardUIController CreateCardController(Card cardChoice, Transform container)
    {
        ICardUIController cardController = null;

        if (cardChoice is PlayerCard)
        {
            cardController = CardFactory.Instance.CreatePlayerCard((PlayerCard)cardChoice, CardViewType.Full, container);
        }
        else if (cardChoice is ActionCard)
        {
            cardController = CardFactory.Instance.CreateActionCard((ActionCard)cardChoice, CardViewType.Full, container);
        }
        else
        {
            Debug.LogError("Trying to create a full card view with a bad card id. [" + cardChoice.Id + "]");
            return null;
        }

        cardController.ViewTransform.localScale = Vector3.one;
        cardController.ViewTransform.localEulerAngles = Vector3.zero;
        return cardController;
    }

    /// <summary>
    /// The tapped view's parent is the slot it was built in, so matching that parent against each
    /// slot finds the pick. With three slots, one match and two misses pass the check; the card
    /// then joins the deck of its kind and that deck is shown.
    /// </summary>
    public void OnSingleTap(EventHandler handler, PointerEventData data)
    {
        ArenaProtoCardChoiceSlot selectedSlot = null;
        List<ArenaProtoCardChoiceSlot> dismissingSlots = new List<ArenaProtoCardChoiceSlot>();
        foreach (ArenaProtoCardChoiceSlot slot in CardChoiceSlots)
        {
            if (handler.transform.parent == slot.transform)
            {
                selectedSlot = handler.transform.parent.GetComponent<ArenaProtoCardChoiceSlot>();
            }
            else
            {
                dismissingSlots.Add(handler.transform.parent.GetComponent<ArenaProtoCardChoiceSlot>());
            }
        }

        if (selectedSlot == null || dismissingSlots.Count < 2)
        {
            Debug.LogError("Didn't caputre the chosen card or dismissed cards correctly. [" + (selectedSlot == null) + "] [" + (dismissingSlots.Count < 2) + "]");
        }
        else
        {
            Card chosenCard = selectedSlot.CardData;
            if (chosenCard is PlayerCard)
            {
                PlayerDeck.Add((PlayerCard)chosenCard);
                ShowPlayerDeck();
            }
            else if(chosenCard is ActionCard)
            {
                ActionDeck.Add((ActionCard)chosenCard);
                ShowActionDeck();
            }
            else
            {
                Debug.LogError("Somethting else weird happend. Chosen card data wasn't a player or action card.");
            }
        }

        // Deck views and the next offer are refreshed even when the pick was not recognised; the
        // card is added before this because the constructor reads both decks.
        UpdateDeckView();

        PresentChoices();
    }
}
