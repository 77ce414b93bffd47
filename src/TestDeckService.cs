using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CoreExtensions;
using OBDALIA.CCGEngine.Models;
using OBDALIA.Data;
using TC.Data;
using UnityEngine;
using OBDALIA.NBAEngine.Models;
using OBDALIA.Utils;

public class TestDeckService : DeckService<CardReference>, IDeckService {
    #region Public Methods
    public ActionCardInstance[] GetActionCardInstances() {
        // Backed by the local test player rather than a server, so results reflect only this
        // device's saved data.
        return TestGamePlayerUtils.Player.ActionCards.Items.ToArray();
    }

    public ActionCardInstance[] GetActionCardInstances(CardReference[] cardRefs) {
        return GetCardInstances<ActionCardInstance, ActionCard>(cardRefs);
    }

    public PlayerCardInstance[] GetPlayerCardInstances() {
        return TestGamePlayerUtils.Player.PlayerCards.Items.ToArray();
    }

    public PlayerCardInstance[] GetPlayerCardInstances(CardReference[] cardRefs) {
        return GetCardInstances<PlayerCardInstance, PlayerCard>(cardRefs);
    }

    /// <summary>
    /// Returns all ActionCard models
    /// </summary>
    public ActionCard[] GetAllActionCards() {
        return DataCache.Find<ActionCard>().ToArray();
    }

    /// <summary>
    /// Returns all PlayerCard models
    /// </summary>
    public PlayerCard[] GetAllPlayerCards() {
        return DataCache.Find<PlayerCard>().ToArray();
    }

    /// <summary>
    /// Returns mapping of ActionCard models and how many CardInstances of that ActionCard exist
    /// </summary>
    public Dictionary<ActionCard, int> GetActionCardCounts() {
        return GetCardCounts<ActionCardInstance, ActionCard>(GetActionCardInstances());
    }

    /// <summary>
    /// Returns mapping of PlayerCard models and how many CardInstances of that PlayerCard exist
    /// </summary>
    public Dictionary<PlayerCard, int> GetPlayerCardCounts() {
        return GetCardCounts<PlayerCardInstance, PlayerCard>(GetPlayerCardInstances());
    }

    /// <summary>
    /// Counts instances per card model; instances whose Card is null are skipped. Keys depend on
    /// TCard equality, so two equal-valued but distinct card objects count separately unless Card
    /// overrides equality.
    /// </summary>
    protected Dictionary<TCard, int> GetCardCounts<TCardInstance, TCard>(TCardInstance[] cardInstances) where TCardInstance : CardInstance<TCard> where TCard : Card, new() {
        var pickupCounts = new Dictionary<TCard, int>();
        foreach(TCardInstance cardInstance in cardInstances) {
            var card = cardInstance.Card;
            if(card != null) {
                if(!pickupCounts.ContainsKey(card)) {
                    pickupCounts[card] = 0;
                }
                pickupCounts[card]++;
            }
        }
        return pickupCounts;
    }

    /// <summary>
    /// Returns the decks the player currently has
    /// </summary>
    public ActionCardDeck[] GetActionCardDecks() {
        return TestGamePlayerUtils.Player.ActionDecks;
    }

    /// <summary>
    /// Returns the decks the player currently has
    /// </summary>
    public PlayerCardDeck[] GetPlayerCardDecks() {
        return TestGamePlayerUtils.Player.PlayerDecks;
    }

    public ActionCardDeck GetActionCardDeck(string name) {
        // First throws when no deck has that name; with duplicate names the earliest wins.
        return TestGamePlayerUtils.Player.ActionDecks.First(x => x.Name == name);
    }

    public PlayerCardDeck GetPlayerCardDeck(string name) {
        return TestGamePlayerUtils.Player.PlayerDecks.First(x => x.Name == name);
    }

    /// <summary>
    /// Attempts to create a decks of the specified name
    /// </summary>
    public IAsyncOp<ActionCardDeck> CreateActionCardDeck(string name) {
        return this.AsyncOp<ActionCardDeck>(CreateActionCardDeckCoroutine(name));
    }

    /// <summary>
    /// Nothing here checks for an existing deck with the same name before adding.
    /// </summary>
    protected IEnumerator CreateActionCardDeckCoroutine(string name) {
        var deck = new ActionCardDeck();
        deck.Name = name;

        TestGamePlayerUtils.Player.AddActionDeck(deck);
        // Saved before yielding, so the deck is persisted by the time the operation returns it.
        TestGamePlayerUtils.Save();
        yield return deck;
    }

    /// <summary>
    /// Attempts to create a decks of the specified name
    /// </summary>
    public IAsyncOp<PlayerCardDeck> CreatePlayerCardDeck(string name, string teamId) {
        return this.AsyncOp<PlayerCardDeck>(CreatePlayerCardDeckCoroutine(name, teamId));
    }

    protected IEnumerator CreatePlayerCardDeckCoroutine(string name, string teamId) {
        var deck = new PlayerCardDeck();
        deck.Name = name;
        deck.TeamId = teamId;

        TestGamePlayerUtils.Player.AddPlayerDeck(deck);
        TestGamePlayerUtils.Save();
        yield return deck;
    }

    /// <summary>
    /// Attempts to update a deck with the specified data
    /// </summary>
    public IAsyncOp<ActionCardDeck> UpdateActionCardDeck(ActionCardDeck deck) {
        return this.AsyncOp<ActionCardDeck>(UpdateActionCardDeckCoroutine(deck));
    }

    protected IEnumerator UpdateActionCardDeckCoroutine(ActionCardDeck deck) {
        // Which deck is replaced is decided by UpdateActionDeck; this only saves afterwards.
        TestGamePlayerUtils.Player.UpdateActionDeck(deck);
        TestGamePlayerUtils.Save();
        yield return deck;
    }

    /// <summary>
    /// Attempts to update a deck with the specified data
    /// </summary>
    public IAsyncOp<PlayerCardDeck> UpdatePlayerCardDeck(PlayerCardDeck deck) {
        return this.AsyncOp<PlayerCardDeck>(UpdatePlayerCardDeckCoroutine(deck));
    }

    protected IEnumerator UpdatePlayerCardDeckCoroutine(PlayerCardDeck deck) {
        TestGamePlayerUtils.Player.UpdatePlayerDeck(deck);
        TestGamePlayerUtils.Save();
        yield return deck;
    }

    #endregion
}
