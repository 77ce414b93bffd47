/*
 * Lets the player pick a playbook from up to five slots, or ask for a new one. Configure hides the
 * close button until the playbook phase has been seen and moves the dialog 1200 units to the
 * right. OnDisplay sorts the decks by name, builds the slots and slides the dialog back in. The
 * result is the chosen deck, a new deck with an empty Id from the add slot, or null from close.
 */
using UnityEngine;
using UnityEngine.UI;
using OBDALIA.NBAEngine.Models;
using Pathfinding.Serialization.JsonFx;
using System;
using System.Collections.Generic;
using OBDALIA.ObjectRegistry;
using DG.Tweening;

public class PlaybookSelectDialog : BaseView<PlaybookSelectDialogData, ActionCardDeck>
{
    /// <summary>
    /// Caps the number of deck slots shown and sets the deck count below which the add slot is
    /// offered.
    /// </summary>
    public const int PLAYBOOK_COUNT_MAX = 5;

    public Button CloseButton;
    public RectTransform Container;
    public GameObject SlotPrefab;
    public GameObject AddSlotPrefab;

    private Vector3 _originalPos;

    protected override bool DoesAndroidBackButtonForceClose()
    {
        return true;
    }

    public override void Configure(PlaybookSelectDialogData data)
    {
        base.Configure(data);

        var tutTracker = Registry.Find<ITutorialTracker>();
        if (!tutTracker.HasSeenPlaybookPhase())
        {
            CloseButton.gameObject.SetActive(false);
        }

        _originalPos = transform.localPosition;
        var offsetPos = _originalPos + new Vector3(1200, 0, 0);
        transform.localPosition = offsetPos;

        _clickBlockerAlphaOverride = 0.7f;
    }

    public override void OnDisplay(bool firstAppearance)
    {
        CloseButton.onClick.AddListener(OnCloseButtonPressed);

        // Sorts the list held in the input data in place, by name.
        _data.ActionCardDecks.Sort(delegate(ActionCardDeck x, ActionCardDeck y)
            {
                return x.Name.CompareTo(y.Name);
            }
        );

        int iterCount = 0;
        foreach (var deck in _data.ActionCardDecks)
        {
            // When ShowDecksWithCardsOnly is set, empty decks are skipped; only decks that get a
            // slot count toward the cap.
            if (!_data.ShowDecksWithCardsOnly || deck.Items.Count > 0)
            {
                var slotObject = GameObject.Instantiate<GameObject>(SlotPrefab);
                var slot = slotObject.GetComponent<PlaybookSlot>();
                var slotData = new PlaybookSlotData();
                slotData.Deck = deck;
                slotData.Callback = OnDeckSelected;
                slotData.ConsiderFullDeck = _data.SlotsConsiderFullDeck;
                slot.Populate(slotData);
                slotObject.transform.SetParent(Container, false);
                ++iterCount;
            }

            if (iterCount >= PLAYBOOK_COUNT_MAX)
            {
                break;
            }
        }

        // Compares the total deck count, not the number shown, so five decks hide the add slot
        // even when some were skipped as empty.
        if (_data.ShowAddPlaybookButton && _data.ActionCardDecks.Count < PLAYBOOK_COUNT_MAX)
        {
            var slotObject = GameObject.Instantiate<GameObject>(AddSlotPrefab);
            var slot = slotObject.GetComponent<AddPlaybookSlot>();
            var slotData = new AddPlaybookSlotData();
            slotData.Callback = OnAddDeckSelected;
            slotData.ButtonName = "NEW PLAYBOOK";
            slot.Populate(slotData);
            slotObject.transform.SetParent(Container, false);
        }

        DOTween.To(() => transform.localPosition, x => transform.localPosition = x, _originalPos, 0.4f).SetEase(Ease.OutExpo);
    }

    private void OnAddDeckSelected()
    {
        // The empty Id sets this new deck apart from the existing decks that OnDeckSelected
        // returns.
        _result = new ActionCardDeck();
        _result.Id = string.Empty;
        Close();
    }
    
    private void OnCloseButtonPressed()
    {
        _result = null;
        Close();
    }

    private void OnDeckSelected(ActionCardDeck deck)
    {
        _result = deck;

        Close();
    }

    public override void WillDestroy()
    {
    }
}

/// <summary>
/// Options for the dialog; both filters default to true.
/// </summary>
public class PlaybookSelectDialogData
{
    public List<ActionCardDeck> ActionCardDecks;
    public bool ShowAddPlaybookButton;
    public bool ShowDecksWithCardsOnly = true;
    public bool SlotsConsiderFullDeck = true;
}
