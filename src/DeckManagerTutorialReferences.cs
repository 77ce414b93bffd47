using CCGKit;
using NBAEngine;
using NBAEngine.Models;
using System;
using TC;
using OBDALIA.NBAEngine.Models;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using ObjectRegistry = OBDALIA.ObjectRegistry;

// Handles specific implementation for Deck Manager Tutorial
public class DeckManagerTutorialReferences : TutorialReferences
{
	/// <summary>
	/// Tray lookups for the pointer's end point go through this manager, and its local decks decide
	/// when each step is complete.
	/// </summary>
	public DeckManager DeckManager;
	public DeckManagerPages Pages;

	public void Awake()
	{
		Pointer.gameObject.SetActive(false);
	}

	public override void ShowDragPlayerPointer()
	{
		base.ShowDragPlayerPointer();

		// The pointer starts at the first page slot that still holds a card; with none, it retries
		// every two seconds until one appears.
		_startingPoint = GetFirstUnusedCardOnPage();

		if (_startingPoint == null)
		{
			Invoke("RestartPointerForPlayer", 2f);
			return;
		}

		DeckManagerTray topTray = DeckManager.GetTopTray();
		_endingPoint = topTray.gameObject;

		Vector2 startPoint2D = Camera.main.WorldToViewportPoint(_startingPoint.transform.position);
		Vector2 endPoint2D = Camera.main.WorldToViewportPoint(_endingPoint.transform.position);

		StartCoroutine(TweenPointer(startPoint2D, endPoint2D));

		// Remove before add so repeated calls never stack duplicate drag listeners.
		Messenger.RemoveListener("OnDeckManagerCardDrag", OnPlayerDragStarts);
		Messenger.AddListener("OnDeckManagerCardDrag", OnPlayerDragStarts);
	}

    public override void OnPlayerDragStarts()
	{	
		// The drop listener is added per drag and removed on drop, so each drag gets exactly one
		// stop callback.
		Messenger.AddListener("OnDeckManagerCardDrop", OnPlayerDragStops);

		base.OnPlayerDragStarts();
	}

    public override void OnPlayerDragStops()
    {
        Messenger.RemoveListener("OnDeckManagerCardDrop", OnPlayerDragStops);

		// The player step needs 10 cards in the player deck; below that the pointer is replayed
		// after five seconds.
		if (DeckManager.LocalPlayerDeck.Items.Count < 10)
		{
			Invoke("RestartPointerForPlayer", 5f);
			return;
		}

		// Only once the deck is full is the drag listener dropped and the step announced.
		Messenger.RemoveListener("OnDeckManagerCardDrag", OnPlayerDragStarts);
		Messenger.Broadcast("UserAddedPlayerToDeck");
	}

	public override void ShowDragActionPointer()
	{
		base.ShowDragActionPointer();
		
		_startingPoint = GetFirstUnusedCardOnPage();

		if (_startingPoint == null)
		{
			Invoke("RestartPointerForAction", 2f);
			return;
		}

		DeckManagerTray topTray = DeckManager.GetTopTray();
		
		Vector3 endingSlot = topTray.SlotGroup.transform.position;

		// Targets the midpoint between the tray origin and its slot group. Example: slot group y 4
		// and tray y 2 give a seam of 1, so the end y is 3.
		float seam = (endingSlot.y - topTray.transform.position.y) * .5f;
		endingSlot.y = endingSlot.y - seam;

		Vector2 startPoint2D = Camera.main.WorldToViewportPoint(_startingPoint.transform.position);
		Vector2 endPoint2D = Camera.main.WorldToViewportPoint(endingSlot);

		StartCoroutine(TweenPointer(startPoint2D, endPoint2D));

		Messenger.RemoveListener("OnDeckManagerCardDrag", OnActionDragStarts);
		Messenger.AddListener("OnDeckManagerCardDrag", OnActionDragStarts);
	}

	public override void OnActionDragStarts()
	{
		Messenger.AddListener("OnDeckManagerCardDrop", OnActionDragStops);

		base.OnActionDragStarts();
	}	
	
	public override void OnActionDragStops()
    {
        Messenger.RemoveListener("OnDeckManagerCardDrop", OnActionDragStops);

		// The target count depends on which tutorial phase is unseen, so it is re-read on every
		// drop.
		if (DeckManager.LocalActionDeck.Items.Count < GetActionCardCountRequirement())
		{
			Invoke("RestartPointerForAction", 2f);
			return;
		}

		Messenger.RemoveListener("OnDeckManagerCardDrag", OnActionDragStarts);

		Messenger.Broadcast("UserAddedActionsToDeck");
	}

    public override void RestartPointerForAction()
	{
		// If you still need to place cards in your deck...
		if (DeckManager.LocalActionDeck.Items.Count < GetActionCardCountRequirement()
			&& !_tween)
		{
			// Continue tutorial.
			ShowDragActionPointer();
		}
	}

    public override void RestartPointerForPlayer()
    {
		// If you still need to place cards in your deck...
		if (DeckManager.LocalPlayerDeck.Items.Count < 10
			&& !_tween)
		{
			// Continue tutorial.
			ShowDragPlayerPointer();
		}
    }

    /*
        Returns the first card the user can drag and drop to their active deck tray.
        This relies on the expectation that, during the tutorial, the user should always be able to drag and drop a player card
        from slot 0 of the page they start with, or an action card from the first shown discipline.
    */
    private GameObject GetFirstUnusedCardOnPage()
	{
		// Only the current page is searched; returns null when every slot is empty or no slot is a
		// MonoBehaviour.
		ICardPageSlot[] slots = Pages.CurrentPage.GetSlots();
		foreach (ICardPageSlot slot in slots)
		{
			// Find the first slot that still holds a card.
			if (slot.GetCardCount() > 0)
			{
                if(slot as MonoBehaviour != null)
                {
                    return (slot as MonoBehaviour).gameObject;
                }
			}
		}

		return null;
	}

	private int GetActionCardCountRequirement()
	{
		ITutorialTracker tutorialTracker = ObjectRegistry.Registry.Find<ITutorialTracker>();

		// Team phase first, then playbook; once both are seen the requirement is 0, so any drop
		// completes the step.
		if (!tutorialTracker.HasSeenTeamPhase())
		{
			// Up to three sets (6 cards) worth of team cards
			return 6;
		}
		else if (!tutorialTracker.HasSeenPlaybookPhase())
		{
			// Team (6) + playbook (6)
			return 12;
		}

		return 0;
	}
}
