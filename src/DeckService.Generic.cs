/*
 * Links card collections to the cards they hold, using the type parameters to pick which card kind
 * to resolve. Card ids are looked up in DataCache, and the actual instances are built by the
 * GetCardInstances overload that takes a reference array. _inventoryService is filled in by the
 * object registry.
 */
using System.Collections.Generic;
using TC.CCGEngine.Models;
using TC.Data;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Card;
using OBDALIA.Renrevel.Collection;
using OBDALIA.Renrevel.Pack;
using OBDALIA.ObjectRegistry;
using OBDALIA.NBAEngine.Models;

public class DeckService<TCardPack, TCardCollection, TCardCollectionProps, TCardReference>
    : DeckService<TCardReference>
    where TCardCollection : BaseCardCollection<TCardCollectionProps, TCardReference>
    where TCardPack : BaseCardPack
    where TCardReference : BaseCardReference
{
    [ObjectRegistryDependency]
    protected IInventoryService<TCardPack, TCardCollection, TCardCollectionProps, TCardReference> _inventoryService;

    public DeckService()
    {
    }

    protected TCardInstance[] GetCardInstances<TCardInstance, TCard>(TCardCollection collection)
        where TCardInstance : CardInstance<TCard>, new()
        where TCard : Card, new()
    {
        return GetCardInstances<TCardInstance, TCard>(collection.CardReferences);
    }

    /// <summary>
    /// Counts copies of each card by looking up every reference's CardId in DataCache and skipping
    /// references that resolve to null. References to ids A, A, B give {A: 2, B: 1}. An empty
    /// collection gives an empty dictionary.
    /// </summary>
    protected Dictionary<TCard, int> GetCardCounts<TCard>(TCardCollection cardCollection)
        where TCard : Card, new()
    {
        Dictionary<TCard, int> cardCounts = new Dictionary<TCard, int>();
        foreach (TCardReference cardRef in cardCollection.CardReferences)
        {
            TCard card = DataCache.Find<TCard>(cardRef.CardId);
            if (ReferenceEquals(card, null))
            {
                continue;
            }
            if (!cardCounts.ContainsKey(card))
            {
                cardCounts[card] = 0;
            }
            cardCounts[card]++;
        }
        return cardCounts;
    }
}
