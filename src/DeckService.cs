/*
 * Builds action-card and player-card decks from the player's card collections in the inventory
 * service, and creates or updates those collections on the server. Queries by card kind read the
 * collection named "default". Deck lists skip the collection named "arena" and pass every other
 * collection through GetDeck, which returns null for collections that do not fit. Create and
 * update are coroutines wrapped in IAsyncOp. Each one waits for its inventory API call and then
 * yields a deck rebuilt from the collection.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using CoreExtensions;
using TC.CCGEngine.Models;
using TC.Data;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Collection;
using OBDALIA.ObjectRegistry;
using OBDALIA.NBAEngine.Models;
using OBDALIA.Utils;
using UnityEngine;
using Logger = OBDALIA.Utils.Logger;

public partial class DeckService : DeckService<CardPack, CardCollection, CardCollectionProps, CardReference>, IObjectRegistryClient, IService,
    IDeckService
{
    [ObjectRegistryDependency]
    protected IAccountService _accountService;

    public DeckService()
    {
    }

    /// <summary>
    /// Returns null, not an empty array, when no "default" collection exists.
    /// </summary>
    public ActionCardInstance[] GetActionCardInstances()
    {
        CardCollection cardCollection = _inventoryService.CardCollectionByName("default");
        if (cardCollection == null)
        {
            return null;
        }
        return GetCardInstances<ActionCardInstance, ActionCard>(cardCollection);
    }

    public ActionCardInstance[] GetActionCardInstances(CardReference[] cardRefs)
    {
        return GetCardInstances<ActionCardInstance, ActionCard>(cardRefs);
    }

    public ActionCard[] GetAllActionCards()
    {
        return DataCache.Find<ActionCard>().ToArray();
    }

    /// <summary>
    /// Unlike the instance getters, this returns an empty dictionary when there is no "default"
    /// collection.
    /// </summary>
    public Dictionary<ActionCard, int> GetActionCardCounts()
    {
        CardCollection cardCollection = _inventoryService.CardCollectionByName("default");
        if (cardCollection == null)
        {
            return new Dictionary<ActionCard, int>();
        }
        return GetCardCounts<ActionCard>(cardCollection);
    }

    public PlayerCardInstance[] GetPlayerCardInstances()
    {
        CardCollection cardCollection = _inventoryService.CardCollectionByName("default");
        if (cardCollection == null)
        {
            return null;
        }
        return GetCardInstances<PlayerCardInstance, PlayerCard>(cardCollection);
    }

    public PlayerCardInstance[] GetPlayerCardInstances(CardReference[] cardRefs)
    {
        return GetCardInstances<PlayerCardInstance, PlayerCard>(cardRefs);
    }

    public PlayerCard[] GetAllPlayerCards()
    {
        return DataCache.Find<PlayerCard>().ToArray();
    }

    public Dictionary<PlayerCard, int> GetPlayerCardCounts()
    {
        CardCollection cardCollection = _inventoryService.CardCollectionByName("default");
        if (cardCollection == null)
        {
            return new Dictionary<PlayerCard, int>();
        }
        return GetCardCounts<PlayerCard>(cardCollection);
    }

    /// <summary>
    /// Sorts by CreatedAt, oldest first. List.Sort is not stable, so collections with equal
    /// CreatedAt can come out in any order. Collections that GetDeck rejects turn into null and are
    /// removed by FindAll. A MIXED collection passes the type check in both this method and
    /// GetPlayerCardDecks.
    /// </summary>
    public ActionCardDeck[] GetActionCardDecks()
    {
        List<CardCollection> cardCollectionList = new List<CardCollection>(_inventoryService.CardCollections.Values.Where(x => x.Name != "arena"));
        cardCollectionList.Sort(delegate(CardCollection c1, CardCollection c2)
        {
            return c1.CreatedAt.CompareTo(c2.CreatedAt);
        });
        List<ActionCardDeck> decks = cardCollectionList.ConvertAll(x => GetActionCardDeck(x))
            .FindAll(x => !ReferenceEquals(x, null));
        return decks.ToArray();
    }

    public PlayerCardDeck[] GetPlayerCardDecks()
    {
        List<CardCollection> cardCollectionList = new List<CardCollection>(_inventoryService.CardCollections.Values.Where(x => x.Name != "arena"));
        cardCollectionList.Sort(delegate(CardCollection c1, CardCollection c2)
        {
            return c1.CreatedAt.CompareTo(c2.CreatedAt);
        });
        List<PlayerCardDeck> decks = cardCollectionList.ConvertAll(x => GetPlayerCardDeck(x))
            .FindAll(x => !ReferenceEquals(x, null));
        return decks.ToArray();
    }

    public ActionCardDeck GetActionCardDeck(string id)
    {
        return GetDeck<ActionCardDeck, ActionCardInstance, ActionCard>(_inventoryService.CardCollectionById(id), CardCollectionType.ACTION);
    }

    protected ActionCardDeck GetActionCardDeck(CardCollection collection)
    {
        return GetDeck<ActionCardDeck, ActionCardInstance, ActionCard>(collection, CardCollectionType.ACTION);
    }

    public PlayerCardDeck GetPlayerCardDeck(string id)
    {
        return GetPlayerCardDeck(_inventoryService.CardCollectionById(id));
    }

    /// <summary>
    /// TeamId always comes from the current account profile, replacing any value the deck was built
    /// with.
    /// </summary>
    protected PlayerCardDeck GetPlayerCardDeck(CardCollection collection)
    {
        PlayerCardDeck deck = GetDeck<PlayerCardDeck, PlayerCardInstance, PlayerCard>(collection, CardCollectionType.PLAYER);
        if (!ReferenceEquals(deck, null))
        {
            deck.TeamId = _accountService.Account.Profile.TeamId;
        }
        return deck;
    }

    /// <summary>
    /// Returns null for a collection that is missing, DELETED, server-managed, or of the wrong
    /// type. MIXED counts as matching both ACTION and PLAYER, so a MIXED collection gives a deck
    /// for either request. For example, a PLAYER collection asked for as ACTION gives null.
    /// </summary>
    protected TDeck GetDeck<TDeck, TCardInstance, TCard>(CardCollection collection, CardCollectionType collectionType)
        where TDeck : CardDeck<TCardInstance, TCard>, new()
        where TCardInstance : CardInstance<TCard>, new()
        where TCard : Card, new()
    {
        if (collection == null || collection.Status == CollectionStatus.DELETED ||
            collection.ServerManaged || 
            (collection.Props.CollectionType != collectionType && collection.Props.CollectionType != CardCollectionType.MIXED))
        {
            return null;
        }
        return GetDeck<TDeck, TCardInstance, TCard>(collection);
    }

    public IAsyncOp<ActionCardDeck> CreateActionCardDeck(string name)
    {
        return this.AsyncOp<ActionCardDeck>(CreateCollectionCoroutine(name, CardCollectionType.ACTION));
    }

    public IAsyncOp<PlayerCardDeck> CreatePlayerCardDeck(string name, string teamId)
    {
        return this.AsyncOp<PlayerCardDeck>(CreateCollectionCoroutine(name, CardCollectionType.PLAYER, teamId));
    }

    /// <summary>
    /// teamId stays null for action decks. On a failed call nothing more is yielded. The switch
    /// only handles ACTION and PLAYER, so a different collectionType would yield no deck.
    /// </summary>
    protected IEnumerator CreateCollectionCoroutine(string name, CardCollectionType collectionType, string teamId = null)
    {
        IAsyncAPICall<CollectionResponse<CardCollection, CardCollectionProps, CardReference>> call
            = _inventoryService.CreateCollection(name, new CardCollectionProps(collectionType, teamId));
        yield return this.WaitFor(call);

        if (!call.HasError)
        {
            CardCollection collection = call.Response.Collection;
            switch (collectionType)
            {
                case CardCollectionType.ACTION:
                    yield return GetActionCardDeck(collection);
                    break;
                case CardCollectionType.PLAYER:
                    yield return GetPlayerCardDeck(collection);
                    break;
            }
        }
    }

    /// <summary>
    /// Only the card instance Ids are sent. UpdateCardDeckCoroutine works out the added and removed
    /// lists from them.
    /// </summary>
    public IAsyncOp<ActionCardDeck> UpdateActionCardDeck(ActionCardDeck deck)
    {
        return this.AsyncOp<ActionCardDeck>(UpdateCardDeckCoroutine(deck.Id, deck.Items.ConvertAll(x => x.Id)));
    }

    public IAsyncOp<PlayerCardDeck> UpdatePlayerCardDeck(PlayerCardDeck deck)
    {
        return this.AsyncOp<PlayerCardDeck>(UpdateCardDeckCoroutine(deck.Id, deck.Items.ConvertAll(x => x.Id)));
    }

    /// <summary>
    /// Turns the wanted instance Ids into a diff against the current references. With existing [a,
    /// b] and updated [b, c], c is added and a is removed. When nothing changes, or the id is
    /// unknown, it returns without calling the server, so no deck is yielded.
    /// </summary>
    protected IEnumerator UpdateCardDeckCoroutine(string id, List<string> updatedCardInstanceList)
    {
        CardCollection collection = _inventoryService.CardCollectionById(id);
        if (collection == null)
        {
            yield break;
        }

        List<CardReference> existingCardRefs = new List<CardReference>(collection.CardReferences);
        List<string> existingCardInstanceList = existingCardRefs.ConvertAll(x => x.Id);
        // Duplicates are checked only against the existing list. Updated [c, c] with an empty
        // existing list gives added [c, c].
        List<string> addedCardIds = updatedCardInstanceList.FindAll(x => !existingCardInstanceList.Exists(y => y == x));
        List<string> removedCardIds = existingCardInstanceList.FindAll(x => !updatedCardInstanceList.Exists(y => y == x));
        if (addedCardIds.Count == 0 && removedCardIds.Count == 0)
        {
            yield break;
        }
        IAsyncAPICall<CollectionResponse<CardCollection, CardCollectionProps, CardReference>> call
            = _inventoryService.UpdateCollection(collection.Id, addedCardIds.ToArray(), removedCardIds.ToArray());
        yield return this.WaitFor(call);

        if (!call.HasError)
        {
            // The deck kind comes from the type in the response, but the deck is built from the
            // collection object looked up at the start of this coroutine.
            switch (call.Response.Collection.Props.CollectionType)
            {
                case CardCollectionType.ACTION:
                    yield return GetActionCardDeck(collection);
                    break;
                case CardCollectionType.PLAYER:
                    yield return GetPlayerCardDeck(collection);
                    break;
            }
        }
    }
}
