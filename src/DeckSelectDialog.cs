/*
 * Base dialog for picking a deck, whose result is the chosen deck or null. Configure hands the
 * input to the base view, wires the back button and builds the selection buttons. A subclass
 * supplies the prefab path and binds each selector object to its deck and callback. OnDeckSelected
 * stores the chosen deck and closes. Back stores null and closes, so a null result means no deck
 * was picked.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using OBDALIA.NBAEngine.Models;

public abstract partial class DeckSelectDialog<TCardInstance, TCard, TInput, TDeck>
    : BaseView<TInput, TDeck>
    where TCardInstance : CardInstance<TCard>
    where TCard : Card, new()
    where TInput : DeckSelectData<TCardInstance, TCard, TDeck>
    where TDeck : CardDeck<TCardInstance, TCard>
{
    //
    // Components
    //
    public Button BackButton;

    //
    // Fields
    //
    public List<RectTransform> DeckSlots;

    //
    // Abstract Members
    //
    protected abstract string _prefabPath { get; }

    /// <summary>
    /// The selector must invoke the callback with its own deck so the choice reaches the dialog.
    /// </summary>
    protected abstract void SetupSelectorObject(
        GameObject selectorObject,
        TDeck deck,
        Action<TDeck> callback
    );

    //
    // Data Configuration
    //
    public override void Configure(TInput data)
    {
        // Runs first so the base view holds the input before the buttons are built from it.
        base.Configure(data);

        // listen for the 'BACK' button press
        BackButton.onClick.AddListener(OnBackPressed);

        // create some generic deck selection buttons
        CreateButtons();
    }

    //
    // Event Handlers
    //
    private void OnBackPressed()
    {
        _result = null;

        Close();
    }

    private void OnDeckSelected(TDeck deck)
    {
        _result = deck;

        Close();
    }

    //
    // BaseView
    //
    public override void OnDisplay(bool firstAppearance)
    {
    }

    public override void WillDestroy()
    {
    }
}
