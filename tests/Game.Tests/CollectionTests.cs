/*
 * Plays the game's collection screens from Splash against the backend: opening packs, editing the
 * roster and playbook, searching the catalogue, trading on the market and changing team. Results
 * are checked both on the screen text and through direct REST reads. Every test begins with
 * StartWithStarterDecks, which lets the team pick build Roster 1 and Playbook 1, marks the other
 * tutorial steps done, runs any server seeding and restarts into the main menu. The helpers read a
 * server collection by name, find the one starter player left out of the roster, and drop freshly
 * made card views onto tray slots.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using TC.Data;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Collection;
using OBDALIA.Renrevel.Market;
using OBDALIA.Renrevel.Pack;
using OBDALIA.Renrevel.Purchase;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The collection's jobs (packs, decks, browsing, market, team logo), played from the game's start.</summary>
public class CollectionTests : BackendTest
{
    const string ClassicPack = "3e2a7c51-5b0d-4c8e-9a61-2f7d0b4c9e13";
    const string SeasonPack = "a4c6e8f0-1b3d-4f5a-8c7e-2d4f6a8b0c93";

    /// <summary>
    /// A new guest picks the first starter team, so the game buys the starter packs and makes the decks; the rest of the
    /// tutorial is marked done through the game's account service, the seeding runs, and the game starts again.
    /// </summary>
    void StartWithStarterDecks(Action seed = null)
    {
        PickTheFirstStarterTeam();
        // The team pick leads into Practice; the tutorial steps are marked only once that scene
        // has loaded and its transition has ended.
        RunUntil(() => SceneManager.GetActiveScene().name == "Practice" && !SceneTransition.InProgress);
        // Unlike StartPastTheTutorial's list, this one has no "starter_pack" and adds "packs2".
        var steps = Registry.Find<IAccountService>().TrackTutorialSteps(new[] { "practice", "deck1", "deck2", "first_game", "packs1", "packs2", "packs3", "store_reminder" });
        RunUntil(() => steps.Done);
        seed?.Invoke();
        // Restart keeps the data folder, so the same guest logs in again after the seeding.
        Restart();
        StartFromSplash();
    }

    /// <summary>
    /// Buys one unit; the response is dropped and any error fails the test.
    /// </summary>
    static void Buy(string product) => Call<PurchaseResponse<CardPack>>((ok, fail) => Registry.Find<IPurchaseClient<CardPack>>().PurchaseProduct(product, null, 1, ok, fail));

    /// <summary>
    /// Single fails the test if no collection, or more than one, has that name.
    /// </summary>
    static CardCollection ServerCollection(string name) => Call<CollectionsResponse<CardCollection, CardCollectionProps, CardReference>>((ok, fail) =>
        Registry.Find<ICollectionClient<CardCollection, CardCollectionProps, CardReference>>().GetCollections(ok, fail)).Collections.Single(c => c.Name == name);

    /// <summary>The starter player the game leaves out of the roster (the page's first card in the deck manager).</summary>
    static CardReference Spare()
    {
        var roster = ServerCollection("Roster 1").CardReferences.Select(c => c.Id).ToList();
        // Only player cards count, since action cards give null from the PlayerCard lookup. Single
        // requires exactly one owned player outside Roster 1.
        return ServerCollection("default").CardReferences.Single(c => DataCache.Find<PlayerCard>(c.CardId) != null && !roster.Contains(c.Id));
    }

    static void OpenTheSpareInTheMarket()
    {
        Click("ManageButton");
        Shows("ADD GUARD");
        // Per Spare's summary, the first condensed card on the page is the spare player.
        Click("PlayerCardCondensedView(Clone)#1");
        Shows("CloseButton [button]");
    }

    [Fact]
    public void APackDroppedOnTheDropZoneOpensIntoTheDefaultCollectionAndItsCardsAreShown()
    {
        // Two ranked wins at 50 coins each pay for the 100-coin classic pack.
        StartWithStarterDecks(() => { EarnRankedWins(2); Buy(ClassicPack); });
        // The ids held beforehand let the test pick out exactly the cards the pack adds.
        var before = ServerCollection("default").CardReferences.Select(c => c.Id).ToList();
        Click("PacksContainer/PacksButton");
        Shows("QuantityLabel \"1\"");
        Drag("Static Pack(Clone)", "DropZone");
        var cards = UnityEngine.Object.FindObjectOfType<PackContentsAnimator>();
        // The pack opens into five cards; the test waits until all five card objects are active.
        RunUntil(() => cards.CardGameObjects.Count(c => c.activeInHierarchy) == 5);
        var opened = ServerCollection("default").CardReferences.Where(c => !before.Contains(c.Id)).ToList();
        Assert.Equal(5, opened.Count);
        foreach (var card in opened)
            Assert.Contains(DataCache.Find<PlayerCard>(card.CardId)?.DisplayName ?? DataCache.Find<ActionCard>(card.CardId).Name, Engine.Screen());

        // The Done button is waited for only after every card has been clicked.
        foreach (var card in cards.CardGameObjects) Click(card.name);
        Shows("DoneButton [button]");
        Click("DoneButton");
        RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu" && !SceneTransition.InProgress);
        // The pack count reads "00" once the only pack is opened.
        Shows("PacksCount \"00\"");
    }

    [Fact]
    public void AfterAPackFailsToOpenAnotherPackDroppedStillOpens()
    {
        // Seven wins give 350 coins, enough for both the classic and the season pack.
        StartWithStarterDecks(() => { EarnRankedWins(7); Buy(ClassicPack); Buy(SeasonPack); });
        Click("PacksContainer/PacksButton");
        Shows("QuantityLabel \"1\"");
        // The first tray's pack is opened elsewhere meanwhile, so dropping it here fails on the server.
        var gone = Registry.Find<IInventoryService>().CardPacks.Values.First()[0].Id;
        Call<PackContentsResponse<CardPack, CardReference>>((ok, fail) => Registry.Find<IPackClient<CardPack, CardReference>>().OpenPack(gone, ok, fail));
        // This is the first tray's pack, already opened through the client, so the server refuses
        // it.
        Drag("Static Pack(Clone)#1", "DropZone");
        Shows("An error occurred. Please try again later.");
        // The error dialog is closed before the second pack is dragged.
        Click("OKButton");
        Drag("Static Pack(Clone)#2", "DropZone");
        var cards = UnityEngine.Object.FindObjectOfType<PackContentsAnimator>();
        RunUntil(() => cards.CardGameObjects.Count(c => c.activeInHierarchy) == 5);
    }

    [Fact]
    public void APlayerDraggedIntoTheRosterTrayIsSavedToTheDeckOnTheServer()
    {
        StartWithStarterDecks();
        var roster = ServerCollection("Roster 1").CardReferences.Select(c => c.Id).ToList();
        var spare = Spare();
        Click("ManageButton");
        Shows("ADD GUARD");
        Drag("PlayerCardCondensedView(Clone)#1", "DeckManagerTraySlot(Clone)#6");
        // Escape leaves the deck manager; the server's roster is read only once the main menu has
        // settled.
        Assert.True(Engine.Key("escape"));
        RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu" && !SceneTransition.InProgress);
        var saved = ServerCollection("Roster 1").CardReferences.Select(c => c.Id).ToList();
        Assert.Equal(10, saved.Count);
        // Except leaves the ids new to the roster, which must be the spare alone.
        Assert.Equal(new[] { spare.Id }, saved.Except(roster));
    }

    [Fact]
    public void ASearchInTheCatalogueNarrowsThePagesToTheCardsItNames()
    {
        StartWithStarterDecks();
        Click("ManageButton");
        Shows("ADD GUARD");
        Click("CollectionButton");
        Shows("ButtonName \"PLAYERS\"");
        Click("UnownedButton");
        // The unowned player catalogue fills seven pages before the search.
        Shows("PAGES  <b>1</b> / 7");
        Click("SearchButton");
        Shows("SEARCH MY CARDS");
        Assert.True(Engine.Type("SearchField", "Malley"));
        Shows("3 HITS");
        Assert.Contains("PAGES  <b>1</b> / 1", Engine.Screen());
        // The matches are sorted, so the order of the names on screen does not matter.
        Assert.Equal(new[] { "F. Malley", "H. Malley", "P. Malley" }, Regex.Matches(Engine.Screen(), "(?m)^Name \"(.*)\"").Select(m => m.Groups[1].Value).Order());
    }

    [Fact]
    public void AnAskPostedInTheMarketViewIsBoughtByAnotherPlayerAndTheCardAndCoinsChangeHands()
    {
        StartWithStarterDecks();
        // The seller's data folder is kept so the seller can log back in after the sale.
        var seller = Engine.PersistentDataPath;
        var spare = Spare();
        OpenTheSpareInTheMarket();
        Click("SellOfferButton");
        Assert.True(Engine.Type("OfferInputField", "120"));
        Shows("Would like to make a market ASK for 120?");
        Click("YesButton");
        Shows("SUCCESS");
        Assert.Contains("RemainingSalaryValue \"$59 m\"", Engine.Screen());
        var ask = Call<MarketOffersResponse<MarketOffer, MarketOfferData>>((ok, fail) => Registry.Find<IMarketClient<MarketOffer, MarketOfferData>>().GetOffers(new MarketOfferFilter(), ok, fail)).Offers.Single();
        // The open ask must carry the spare's instance id and the typed price of 120.
        Assert.Equal((spare.Id, 120, MarketOfferStatus.OPEN), (ask.CardInstanceId, ask.Amount, ask.Status));

        // A new empty data folder makes the restart log in as a second guest, the buyer.
        Engine.PersistentDataPath = System.IO.Directory.CreateTempSubdirectory("game-tests").FullName;
        Restart();
        StartWithStarterDecks(() => EarnRankedWins(10));
        OpenTheSpareInTheMarket();
        Shows("BuyNowButton [button]\n");
        Click("BuyNowButton");
        Shows("You successfully bought the card.");
        Assert.Contains(spare.Id, ServerCollection("default").CardReferences.Select(c => c.Id));
        // Ten wins give the buyer 500 coins; 500 - 120 = 380 after the purchase.
        Assert.Equal(380, Registry.Find<IAccountService>().Account.Currencies.Common);

        Engine.PersistentDataPath = seller;
        Restart();
        // The seller earned no wins, so its 120 coins are the sale price alone.
        Assert.Equal(120, LogIn().Currencies.Common);
        Assert.DoesNotContain(spare.Id, ServerCollection("default").CardReferences.Select(c => c.Id));
    }

    [Fact]
    public void TheFirstTeamChangeIsFreeAndTheNextCosts200Coins()
    {
        // Ten wins give 500 coins, so the second team change can be paid for.
        StartWithStarterDecks(() => EarnRankedWins(10));
        Click("ManageButton");
        Shows("ADD GUARD");
        Click("TeamLogoButton");
        Shows("FREE TEAM CHANGE");
        Click("OKButton");
        Shows("SELECT A TEAM");
        Click("Button#2");
        Click("YesButton");
        Shows("TEAM UPDATED");
        // The first change sets the team to CHI and leaves the coins at 500.
        Assert.Equal(("CHI", 500), ServerAccount());

        Click("OKButton");
        Click("TeamLogoButton");
        Shows("SELECT A TEAM");
        Click("Button#3");
        Click("YesButton");
        Shows("SUCCESSFUL PURCHASE");
        // The second change costs 200: 500 - 200 = 300, and the team becomes BOS.
        Assert.Equal(("BOS", 300), ServerAccount());
    }

    static (string, int) ServerAccount()
    {
        // Both values are read from the server rather than from the game's own account service.
        var account = Call<AccountResponse<Account>>((ok, fail) => Registry.Find<IAccountClient<Account, Peer>>().GetAccount(ok, fail)).Account;
        return (account.Profile.TeamId, account.Currencies.Common);
    }

    /// <summary>Drags a card the player does not hold yet (as a pack would bring it) onto a tray slot of the deck manager.</summary>
    static void DropNew(ICardUIController card, string slot)
    {
        // The view is registered with the dragger and its drag events enabled so it can be picked
        // up, as cards already on the page can.
        Dragger.Instance.Register((IDraggable)card);
        card.Events.DragEnabled = true;
        // The hash code gives each made card a name of its own, so Drag finds it by that name.
        card.ViewTransform.name = "NewCard" + card.GetHashCode();
        Drag(card.ViewTransform.name, slot);
    }

    /// <summary>
    /// Makes a condensed view of a new instance with a random id around one card id; the server has
    /// no such instance.
    /// </summary>
    static PlayerCardInstanceUIController Player(string id) => CardFactory.Instance.CreatePlayerCard(new PlayerCardInstance { Id = Guid.NewGuid().ToString(), CardIds = new[] { id } }, CardViewType.Condensed);

    [Fact]
    public void TheRosterTakesSixForwardsAndFourGuardsWithinASalaryCapOf300()
    {
        StartWithStarterDecks();
        Click("ManageButton");
        Shows("RemainingSalaryValue \"$59 m\"");
        DropNew(Player("mia-06"), "DeckManagerTraySlot(Clone)#6");
        // mia-06 uses $29 m of the $59 m left.
        Shows("RemainingSalaryValue \"$30 m\"");
        Drag("PlayerCardCondensedView(Clone)#1", "DeckManagerTraySlot(Clone)#1");
        // The spare is refused in slot 1: its name does not appear in bold.
        Assert.DoesNotContain("C. Osterdrick</b>", Engine.Screen());

        Drag("PlayerCardDeckSlotView(Clone)#7", "DeckPages");
        // Moving the slot 7 player back to the pages frees $27 m, from $30 m to $57 m.
        Shows("RemainingSalaryValue \"$57 m\"");
        Drag("PlayerCardCondensedView(Clone)#1", "DeckManagerTraySlot(Clone)#7");
        Assert.DoesNotContain("C. Osterdrick</b>", Engine.Screen());

        DropNew(Player("chi-16"), "DeckManagerTraySlot(Clone)#7");
        // chi-16 takes $48 m of the $57 m left.
        Shows("RemainingSalaryValue \"$9 m\"");
        Drag("PlayerCardDeckSlotView(Clone)#10", "DeckPages");
        Shows("RemainingSalaryValue \"$35 m\"");
        DropNew(Player("bos-15"), "DeckManagerTraySlot(Clone)#10");
        // bos-15 is refused and the $35 m left stays as it was; bos-14 then uses exactly $35 m,
        // leaving $0 m.
        Assert.Contains("RemainingSalaryValue \"$35 m\"", Engine.Screen());
        DropNew(Player("bos-14"), "DeckManagerTraySlot(Clone)#10");
        Shows("RemainingSalaryValue \"$0 m\"");
    }

    [Fact]
    public void ThePlaybookTakesSixOffenseAndSixDefenseCardsOfAtMost25PointsEach()
    {
        StartWithStarterDecks();
        Click("ManageButton");
        Shows("ADD GUARD");
        Click("PlaybookBasedButton");
        Shows("PLAYBOOK 1");
        Click("Button#1");
        Shows("ADD OFFENSE");
        // Points gives the offense total, then the defense total; the offense tray starts empty at
        // 0.
        Assert.Equal(new[] { "0", "12" }, Points());
        DropNew(Action("act-23"), "DeckManagerTraySlot(Clone)#7");
        // act-23 dropped in slot 7 leaves both totals as they were.
        Assert.Equal(new[] { "0", "12" }, Points());

        for (int i = 0; i < 5; i++) DropNew(Action("act-30"), "DeckManagerTraySlot(Clone)#1");
        // Five act-30 cards at 5 points each take the offense from 0 to 25.
        Assert.Equal(new[] { "25", "12" }, Points());
        Drag("ActionCardCondensedView(Clone)#1", "DeckManagerTraySlot(Clone)#6");
        // At 25 offense points, the card dragged to slot 6 adds nothing.
        Assert.Equal(new[] { "25", "12" }, Points());
    }

    /// <summary>
    /// Made like Player, but as an action card instance.
    /// </summary>
    static ActionCardInstanceUIController Action(string id) => CardFactory.Instance.CreateActionCard(new ActionCardInstance { Id = Guid.NewGuid().ToString(), CardIds = new[] { id } }, CardViewType.Condensed);

    /// <summary>The action points in the offense and the defense tray.</summary>
    static string[] Points() => Regex.Matches(Engine.Screen(), "CardCountText \"(\\d+)/").Select(m => m.Groups[1].Value).ToArray();
}
