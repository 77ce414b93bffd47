/*
 * Lays out a page of card slots in a grid for a deck manager and keeps a "new card" badge on each
 * slot. Init copies the config into the grid, blocks deck manager clicks and lifts the block 1.5
 * seconds later. SetCards builds slots on the first call and rewrites them in place on later
 * calls, then runs the badge pass. Subclasses build slot objects through CreateCardSlot. Seen-card
 * ids live on the DeckManager and are also saved to PlayerPrefs as comma-joined strings. Init must
 * run before SetCards, because Init creates the slot list.
 */
using System.Collections.Generic;
using OBDALIA.NBAEngine;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Operations;
using OBDALIA.ObjectRegistry;
using UnityEngine;
using UnityEngine.UI;

public abstract class DeckManagerCardPage : MonoBehaviour, IObjectRegistryClient, ICardPage
{
    public GridLayoutGroup Grid;

	/// <summary>
	/// Order matches the grid's child order, so a list index is a grid position; ReplaceCards
	/// relies on this. Null until Init runs.
	/// </summary>
	public List<ICardPageSlot> _slots;

    /// <summary>
    /// Taken from config.PageManager in Init; the seen-id and page-size logic below reads through
    /// it.
    /// </summary>
    private DeckManagerPages _cardPageManager;
    protected BaseCardPageConfig _config;

    /// <summary>
    /// Filled in by InjectObjectRegistryDependencies in Awake.
    /// </summary>
    [ObjectRegistryDependency]
    protected IDeckService _deckService;

    public ICardPageSlot[] GetSlots()
    {
        return this._slots.ToArray();
    }

    public void Awake()
    {
        this.InjectObjectRegistryDependencies();
    }

	public void Init(BaseCardPageConfig config)
	{
		_config = config;
        _cardPageManager = _config.PageManager;
        // Clicks stay blocked while the page settles; EnableCardDragging lifts the block on a
        // timer.
        _config.PageManager.DeckManager.BlockClicks(true);

		Grid.cellSize = _config.CellSize;
		Grid.constraintCount = _config.ColumnCount;
		Grid.spacing = _config.CellSpacing;
		Grid.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0));

		// A fresh empty list makes the next SetCards take the AddCards path.
		_slots = new List<ICardPageSlot>();
		// Scheduled by method name, so renaming EnableCardDragging also breaks the CancelInvoke in
		// OnDestroy.
		Invoke("EnableCardDragging", 1.5f);
	}

	private void EnableCardDragging()
	{
		_config.PageManager.DeckManager.BlockClicks(false);
	}

	public void ShowAllCards()
	{
		gameObject.SetActive(true);
	}

	public void HideAllCards()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// An empty slot list means the page is new and gets built; otherwise the existing slots are
	/// reused in place.
	/// </summary>
	public void SetCards(List<ICardData> cards)
	{
		if (_slots.Count == 0)
		{
			AddCards(cards);
		}
		else
		{
            ReplaceCards(cards);
		}

		UpdateNewCardUI();

		// Frees assets that are no longer referenced, such as those held by slots destroyed in
		// SubstituteSlot.
		Resources.UnloadUnusedAssets();
    }

    /// <summary>
    /// Shows the badge only the first time a card id is met. For example, unseen ids "a" and "b"
    /// both get the badge and are recorded, so the next call hides it on both. Slots with null card
    /// data are skipped and keep their badge state, while slots with a count below 1 always lose
    /// it.
    /// </summary>
    private void UpdateNewCardUI()
    {
        List<string> playerCardIds = new List<string>();
        List<string> actionCardIds = new List<string>();

        foreach (ICardPageSlot slot in _slots)
        {
            DeckPageSlotConfig slotConfig = slot.GetConfig();
            if (slotConfig.CardData == null)
            {
                continue;
            }

            if (slot.GetCardCount() < 1)
            {
                slot.ShowNewUI(false);
                continue;
            }

            string cardDataId = string.Empty;

            // Instance types carry their id on the wrapped Card; plain card types carry it
            // directly. Any other type loses the badge.
            if (slotConfig.CardData is OBDALIA.NBAEngine.Models.PlayerCardInstance)
            {
                cardDataId = (slotConfig.CardData as OBDALIA.NBAEngine.Models.PlayerCardInstance).Card.Id;
            }
            else if (slotConfig.CardData is OBDALIA.NBAEngine.Models.PlayerCard)
            {
                cardDataId = (slotConfig.CardData as OBDALIA.NBAEngine.Models.PlayerCard).Id;
            }
            else if (slotConfig.CardData is OBDALIA.NBAEngine.Models.ActionCardInstance)
            {
                cardDataId = (slotConfig.CardData as OBDALIA.NBAEngine.Models.ActionCardInstance).Card.Id;
            }
            else if (slotConfig.CardData is OBDALIA.NBAEngine.Models.ActionCard)
            {
                cardDataId = (slotConfig.CardData as OBDALIA.NBAEngine.Models.ActionCard).Id;
            }
            else
            {
                slot.ShowNewUI(false);
                continue;
            }

            if (string.IsNullOrEmpty(cardDataId))
            {
                slot.ShowNewUI(false);
                continue;
            }

            // The seen list is picked by interface, not by the concrete type matched above, and a
            // type matching neither interface gets no ShowNewUI call.
            if (slotConfig.CardData is OBDALIA.NBAEngine.Models.IPlayerCardData)
            {
                if (!HasSeenPlayerNewUI(cardDataId))
                {
                    slot.ShowNewUI(true);
                    playerCardIds.Add(cardDataId);
                }
                else
                {
                    slot.ShowNewUI(false);
                }
            }
            else if (slotConfig.CardData is OBDALIA.NBAEngine.Models.IActionCardData)
            {
                if (!HasSeenActionNewUI(cardDataId))
                {
                    slot.ShowNewUI(true);
                    actionCardIds.Add(cardDataId);
                }
                else
                {
                    slot.ShowNewUI(false);
                }
            }
        }

        // The seen lists are only touched when some id was newly badged.
        if (playerCardIds.Count > 0)
        {
            SetSeenPlayerNewUI(playerCardIds);
        }

        if (actionCardIds.Count > 0)
        {
            SetSeenActionNewUI(actionCardIds);
        }
    }

    /// <summary>
    /// Merges the incoming ids into the DeckManager's seen list without duplicates, then saves the
    /// merged list. For example, stored [x] plus incoming [x, y] adds one id and saves "x,y".
    /// </summary>
    private void SetSeenPlayerNewUI(List<string> playerCardIds)
    {
        List<string> newPlayerCardIds = this._cardPageManager.DeckManager.GetSeenPlayerCardIds();

        int addedCount = 0;

        foreach (string playerCardId in playerCardIds)
        {
            if (newPlayerCardIds.Contains(playerCardId))
            {
                continue;
            }

            newPlayerCardIds.Add(playerCardId);
            addedCount++;
        }

        // No wants ot write unnecessarily if nothing has changed.
        if (addedCount == 0)
        {
            return;
        }

        string[] newPlayerCardIdsArray = newPlayerCardIds.ToArray();
        string newPlayerCardIdsString = string.Join(",", newPlayerCardIdsArray);

        // The whole merged list is written each time, not just the added ids.
        PlayerPrefs.SetString("deck_management:newPlayerCardsIds", newPlayerCardIdsString);

        this._cardPageManager.DeckManager.SetSeenPlayerCardIds(newPlayerCardIds);
    }

    /// <summary>
    /// Looks the id up in the seen list by a linear search.
    /// </summary>
    public bool HasSeenPlayerNewUI(string playerCardId)
    {
        List<string> cardIds = this._cardPageManager.DeckManager.GetSeenPlayerCardIds();
        bool result = cardIds.Contains(playerCardId);
        return result;
    }

    /// <summary>
    /// Same merge and save as the player version, under the action key and the action list.
    /// </summary>
    private void SetSeenActionNewUI(List<string> actionCardIds)
    {
        List<string> newActionCardIds = this._cardPageManager.DeckManager.GetSeenActionCardIds();

        int addedCount = 0;

        foreach (string actionCardId in actionCardIds)
        {
            if (newActionCardIds.Contains(actionCardId))
            {
                continue;
            }

            newActionCardIds.Add(actionCardId);
            addedCount++;
        }

        // No wants ot write unnecessarily if nothing has changed.
        if (addedCount == 0)
        {
            return;
        }

        string[] newActionCardIdsArray = newActionCardIds.ToArray();
        string newActionCardIdsString = string.Join(",", newActionCardIdsArray);

        PlayerPrefs.SetString("deck_management:newActionCardsIds", newActionCardIdsString);

        this._cardPageManager.DeckManager.SetSeenActionCardIds(newActionCardIds);
    }

    public bool HasSeenActionNewUI(string actionCardId)
    {
        List<string> cardIds = this._cardPageManager.DeckManager.GetSeenActionCardIds();
        bool result = cardIds.Contains(actionCardId);
        return result;
    }

	/// <summary>
	/// Pads the page with empty slots up to CardPageMax. For example, 5 cards with a maximum of 8
	/// give 3 blank slots. With more cards than the maximum, dif is negative, no padding is added
	/// and the page holds more slots than CardPageMax.
	/// </summary>
	protected void AddCards(List<ICardData> cards)
	{
		int addedCount = 0;

		foreach (ICardData cardData in cards)
		{
			AddCardSlot(cardData);
			addedCount++;
		}

		var dif = _cardPageManager.CardPageMax - addedCount;
		for (int i = 0; i < dif; i++)
		{
			AddCardSlot(null);
		}
	}

	/// <summary>
	/// Needs _slots to hold at least cards.Count and CardPageMax entries, as built by AddCards;
	/// otherwise the index lookups throw.
	/// </summary>
	protected void ReplaceCards(List<ICardData> cards)
	{
        int updatedCount = 0;

		// Update existing cards with new data
		foreach (ICardData cardData in cards)
		{
			ICardPageSlot existingSlot = _slots[updatedCount];
			
            // A slot is reused only when both the old and new data are non-null and of the same
            // runtime type; any other pairing gets a freshly created slot from CreateCardSlot.
            if (cardData != null && existingSlot.GetConfig().CardData != null
                && existingSlot.GetConfig().CardData.GetType() == cardData.GetType())
            {
				UpdateCardSlot(existingSlot, cardData);
			}
			else
			{
				SubstituteSlot(existingSlot, cardData);
            }
            
			// SubstituteSlot keeps the list length and position, so this index stays aligned with
			// _slots.
			updatedCount++;
		}

		// Reset existing cards to empty
		for (int i = updatedCount; i < _cardPageManager.CardPageMax; i++)
		{
			var slot = _slots[i];
			UpdateCardSlot(slot, null);
		}
	}

	protected void UpdateCardSlot(ICardPageSlot slot, ICardData cardData)
	{
		this.InitializeSlot(slot, cardData);
	}

    /// <summary>
    /// Adds the slot with no rotation, at the end of both the list and the grid.
    /// </summary>
    protected void AddCardSlot(ICardData cardData)
    {
        ICardPageSlot newSlot = CreateCardSlot(cardData);
        AddSlotToGrid(newSlot, cardData, 0);
    }

    /// <summary>
    /// The list and grid position of the slot stay the same. The new slot is inserted at the old
    /// index, which pushes the old one up by one. The old slot is then removed and destroyed, so
    /// the list length does not change.
    /// </summary>
    protected void SubstituteSlot(ICardPageSlot existingSlot, ICardData cardData)
    {
        // Get the sibling index of the existing slot
        int siblingIndex = _slots.IndexOf(existingSlot);
        
        // Create a new slot
        var newSlot = CreateCardSlot(cardData);
        // The slot is configured before it is parented and placed.
        this.InitializeSlot(newSlot, cardData);

        // Add the new slot to the list at the same position as the existing slot
        _slots.Insert(siblingIndex, newSlot);

        // Set the parent of the new slot to this card page
        newSlot.ViewTransform().SetParent(Grid.transform);
        
        // Set the local position and scale of the new slot
        (newSlot.ViewTransform() as RectTransform).SetSiblingIndex(siblingIndex);
        newSlot.ViewTransform().localPosition = existingSlot.ViewTransform().localPosition;
        newSlot.ViewTransform().localScale = Vector3.one;
        newSlot.ViewTransform().rotation = Quaternion.Euler(Vector3.zero);

        // Remove the existing slot from the list
        _slots.Remove(existingSlot);

        // Set the parent of the existing slot to null
        existingSlot.ViewTransform().SetParent(null);

        // Destroy the existing slot
        UnityEngine.Object.Destroy(existingSlot.ViewTransform().gameObject);
    }

	/// <summary>
	/// The child count is read before parenting, so the z offset grows 0.01 per slot; with three
	/// children the new slot gets z 0.03. rotation is a world-space tilt about the x axis, in
	/// degrees.
	/// </summary>
	protected void AddSlotToGrid(ICardPageSlot cardSlot, ICardData cardData, float rotation = 0)
	{
		_slots.Add(cardSlot);

		this.InitializeSlot(cardSlot, cardData);

		var index = Grid.transform.childCount;
		var zOffset = 0.01f * index;

		cardSlot.ViewTransform().SetParent(Grid.transform);
		cardSlot.ViewTransform().localPosition = new Vector3(0, 0, zOffset);
		cardSlot.ViewTransform().localScale = Vector3.one;
		cardSlot.ViewTransform().rotation = Quaternion.Euler(new Vector3(rotation, 0, 0));
	}

    /// <summary>
    /// Each call builds a new config, so a slot never keeps data from its last use. Drag and
    /// count-tab flags come from the page config; the card scale is a fixed uniform 2.1.
    /// </summary>
    protected void InitializeSlot(ICardPageSlot cardSlot, ICardData cardData)
    {
        DeckPageSlotConfig config = new DeckPageSlotConfig();
        config.DeckPages = this._cardPageManager;
        config.CardData = cardData;
        config.IsDraggingEnabled = this._config.IsDraggingEnabled;
        config.ShowCountTabs = this._config.ShowCountTabs;
        config.CardScale = new Vector3(2.1f, 2.1f, 2.1f);

		cardSlot.Init(config);
    }

    protected abstract ICardPageSlot CreateCardSlot(ICardData cardData);

    public DeckManagerPages GetPageManager()
    {
        return _cardPageManager;
    }

    public void RefreshSlots()
    {
		foreach (ICardPageSlot cardPageSlot in _slots)
		{
			cardPageSlot.UpdateCardCount();
		}
	}

	public void BlockClicks(bool value)
	{
		foreach (ICardPageSlot cardPageSlot in _slots)
		{
			cardPageSlot.BlockClicks(value);
		}
	}

	public Transform ViewTransform()
	{
		// Unity's overloaded null check makes this false once the component is destroyed, so a
		// destroyed page returns null.
		if (this != null && this.gameObject != null)
		{
			return this.gameObject.transform;
		}

		return null;
	}

	public bool IsDeckBuilding()
	{
		return this.GetPageManager().DeckManager.GetSceneState() == DeckManager.DeckSceneState.DECK_BUILDING;
	}

	public void OnDestroy()
	{
        // Cancels the click unblock that Init scheduled, if it has not run yet.
        this.CancelInvoke("EnableCardDragging");
	}
}
