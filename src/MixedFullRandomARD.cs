/*
 * Draws up to three choices at random from the whole card pool, accepting any player or action
 * card that still fits its deck, and returns null once both decks are complete. Fewer than three
 * come back when the pool runs out of fitting cards.
 */
using System.Linq;
using TC.Data;
using OBDALIA.NBAEngine.Models;
using UnityEngine;
using System.Collections.Generic;

public class MixedFullRandomARD : BaseArenaProtoDeckConstructor
{
    public override Card[] NextChoicesFor(List<PlayerCard> playerDeck, List<ActionCard> actionDeck)
    {
        // ToList gives a separate list, so the removals below don't change the cache's own
        // collection.
        List<Card> allPossibleCards = DataCache.Find<Card>().ToList();
        List<Card> cardChoices = new List<Card>();

        if (ValidPlayerDeck(playerDeck) && ValidActionDeck(actionDeck))
        {
            return null;
        }

        while (cardChoices.Count < CARD_CHOICE_COUNT && allPossibleCards.Count > 0)
        {
            Card randomCard = allPossibleCards[Random.Range(0, allPossibleCards.Count)];
            bool validCard = false;
            // A card of neither kind is never accepted but still leaves the pool.
            bool playerCard = randomCard is PlayerCard;
            bool actionCard = randomCard is ActionCard;
            // Every drawn card is removed from the pool, so the loop ends only
            // when there are three choices or the pool is empty.
            if (!cardChoices.Contains(randomCard))
            {
                if (playerCard)
                {
                    if (ValidPlayerAddition((PlayerCard)randomCard, playerDeck))
                    {
                        validCard = true;
                    }
                    else
                    {
                        allPossibleCards.Remove(randomCard);
                    }
                }
                else if (actionCard)
                {
                    if (ValidActionAddition((ActionCard)randomCard, actionDeck))
                    {
                        validCard = true;
                    }
                    else
                    {
                        allPossibleCards.Remove(randomCard);
                    }
                }
            }
            allPossibleCards.Remove(randomCard);
            if (validCard)
            {
                cardChoices.Add(randomCard);
            }
        }
        return cardChoices.ToArray();
    }
}
