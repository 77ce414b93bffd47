/*
 * Carries the array of decks offered to a deck selection dialog as its configuration input.
 */
using TC.CCGEngine.Models;
using OBDALIA.NBAEngine.Models;

public class DeckSelectData<TCardInstance, TCard, TDeck>
    where TCardInstance : CardInstance<TCard>
    where TCard : Card, new()
    where TDeck : CardDeck<TCardInstance, TCard>
{
    public TDeck[] DeckList;

    public DeckSelectData(TDeck[] deckList)
    {
        DeckList = deckList;
    }
}
