/*
 * Supplies the card-reference-only part of the deck service, turning reference arrays into card
 * instances. The typed DeckService subclasses build on it.
 */
using System.Collections.Generic;
using TC.CCGEngine.Runtime;
using TC.CCGEngine.Models;
using OBDALIA.Renrevel;
using OBDALIA.Renrevel.Card;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;

public partial class DeckService<TCardReference> : BaseService
    where TCardReference : BaseCardReference
{
    [ObjectRegistryDependency]
    protected IStaticDataService _staticData;

    public DeckService()
    {
    }

    /// <summary>
    /// Calls GetCardInstance once per reference and leaves out any null results, so the returned
    /// array can be shorter than cardRefs.
    /// </summary>
    protected TCardInstance[] GetCardInstances<TCardInstance, TCard>(TCardReference[] cardRefs)
        where TCardInstance : CardInstance<TCard>, new()
        where TCard : Card, new()
    {
        List<TCardInstance> cards = new List<TCardInstance>();
        foreach (TCardReference cardRef in cardRefs)
        {
            TCardInstance card = GetCardInstance<TCardInstance, TCard>(cardRef);
            if (!ReferenceEquals(card, null))
            {
                cards.Add(card);
            }
        }
        return cards.ToArray();
    }
}
