/*
 * Test component that exercises the account, deck, store and market services once login is done.
 * It waits for successful authentication and ready static data. It then gives the player starter
 * action and player cards and decks if they have none, and logs the counts. Next it lists the
 * first action card for sale. It logs the counts again and logs the offers, both for that card and
 * for all active offers.
 */
using System;
using System.Collections;
using CoreExtensions;
using OBDALIA.Renrevel.Pack;
using OBDALIA.ObjectRegistry;
using UnityEngine;
using Logger = OBDALIA.Utils.Logger;

public class MarketTest : MonoBehaviour, IObjectRegistryClient
{
    [ObjectRegistryDependency]
    protected IAccountService _accountService;

    [ObjectRegistryDependency]
    protected IAuthenticationService _authService;

    [ObjectRegistryDependency]
    protected IInventoryService _inventoryService;

    [ObjectRegistryDependency]
    protected IDeckService _deckService;

    [ObjectRegistryDependency]
    protected IMatchService _matchService;

    [ObjectRegistryDependency]
    protected IGameService _gameService;

    [ObjectRegistryDependency]
    protected IMarketService _marketService;

    [ObjectRegistryDependency]
    protected IPackClient<CardPack, CardReference> _packClient;

    [ObjectRegistryDependency]
    protected IStoreService _storeService;

    [ObjectRegistryDependency]
    protected OBDALIA.Renrevel.Market.IMarketClient<MarketOffer, MarketOfferData> _marketClient;

    [ObjectRegistryDependency]
    protected IStaticDataService _staticData;

    public void Awake()
    {
        this.InjectObjectRegistryDependencies();
    }

    public IEnumerator Start()
    {
        // Both conditions must hold. Deck and store calls below depend on a logged-in session and
        // on static data.
        while (_authService.AuthStatus != AuthenticationStatus.SUCCESS || !_staticData.IsReady)
        {
            yield return null;
        }

        Logger.Log("Logged in...");

        yield return this.WaitFor(_inventoryService.RefreshCollections());

        // Set when a starter pack is bought, so collections are refreshed a second time and the
        // new cards show up in the counts.
        var addedCards = false;

        // Each starter step runs only when that collection is empty. Running the test again on an
        // account that already has them skips all four.
        if (_deckService.GetActionCardInstances().Length == 0)
        {
            yield return this.WaitFor(_storeService.PurchaseStarterActionPack());

            addedCards = true;
        }
        if (_deckService.GetActionCardDecks().Length == 0)
        {
            yield return this.WaitFor(_deckService.CreateActionCardDeck("Playbook 1"));
        }
        if (_deckService.GetPlayerCardInstances().Length == 0)
        {
            // The same "BOS" value is used for the starter player pack and the player deck below.
            yield return this.WaitFor(_storeService.PurchaseStarterPlayerPack("BOS"));

            addedCards = true;
        }
        if (_deckService.GetPlayerCardDecks().Length == 0)
        {
            yield return this.WaitFor(_deckService.CreatePlayerCardDeck("Roster 1", "BOS"));
        }

        if (addedCards)
        {
            yield return this.WaitFor(_inventoryService.RefreshCollections());
        }

        yield return this.WaitFor(_inventoryService.RefreshPacks());

        Logger.Log($"Action Decks: {_deckService.GetActionCardDecks().Length}");
        Logger.Log($"Player Decks: {_deckService.GetPlayerCardDecks().Length}");
        Logger.Log($"Action Cards: {_deckService.GetActionCardInstances().Length}");
        Logger.Log($"Player Cards: {_deckService.GetPlayerCardInstances().Length}");

        var card = _deckService.GetActionCardInstances()[0];

        // A LIMIT ask at 100 for the first action card instance. The operation's Value holds the
        // resulting offer.
        var askOp = _marketService.CreateCardAsk(card.Id, OBDALIA.Renrevel.Market.MarketOrderType.LIMIT, 100);

        yield return this.WaitFor(askOp);

        var o = askOp.Value;

        Logger.Log($"Offer Status: {o.Status}");

        // Refreshing collections again lets the logged counts show the effect of listing the card.
        yield return this.WaitFor(_inventoryService.RefreshCollections());

        Logger.Log($"Action Decks: {_deckService.GetActionCardDecks().Length}");
        Logger.Log($"Player Decks: {_deckService.GetPlayerCardDecks().Length}");
        Logger.Log($"Action Cards: {_deckService.GetActionCardInstances().Length}");
        Logger.Log($"Player Cards: {_deckService.GetPlayerCardInstances().Length}");

        // Asks are looked up by the card's first CardIds entry, not by the instance Id used to
        // create the ask.
        var offersOp = _marketService.GetCardAsks(card.CardIds[0]);

        yield return this.WaitFor(offersOp);

        foreach (var offer in offersOp.Value)
        {
            Logger.Log($"Offer Status: {offer.Status}");
        }

        // The variable is reused, so GetActiveOffers returns the same operation type as
        // GetCardAsks.
        offersOp = _marketService.GetActiveOffers();

        yield return this.WaitFor(offersOp);

        foreach (var offer in offersOp.Value)
        {
            Logger.Log($"Offer Status: {offer.Status}");
        }

        Logger.Log("Profile name: " + Account.Instance.Profile.Name);
    }
}
