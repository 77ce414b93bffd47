using System.Collections.Generic;
using OBDALIA.NBAEngine.Models;
using OBDALIA.Renrevel.Card;
using TC.Data;

public partial class DeckService<TCardReference>
{
    /// <summary>
    /// The owned card as an instance of its card definition; null when the definition is not in
    /// the DataCache.
    /// </summary>
    protected TCardInstance GetCardInstance<TCardInstance, TCard>(TCardReference cardRef)
        where TCardInstance : CardInstance<TCard>, new()
        where TCard : Card, new()
    {
        if (DataCache.Find<TCard>(cardRef.CardId) == null)
        {
            return null;
        }
        return new TCardInstance { Id = cardRef.Id, CardIds = new[] { cardRef.CardId } };
    }
}

public partial class DeckService
{
    /// <summary>
    /// The collection as a deck of the card instances it holds.
    /// </summary>
    protected TDeck GetDeck<TDeck, TCardInstance, TCard>(CardCollection collection)
        where TDeck : CardDeck<TCardInstance, TCard>, new()
        where TCardInstance : CardInstance<TCard>, new()
        where TCard : Card, new()
    {
        var deck = new TDeck { Id = collection.Id, Name = collection.Name };
        deck.Load(new List<TCardInstance>(GetCardInstances<TCardInstance, TCard>(collection)));
        return deck;
    }
}
