/*
 * Builds three choices that include at least one player card while the player deck is incomplete
 * and at least one action card while the action deck is incomplete. The guaranteed picks come
 * first; the remaining places are filled by a coin flip between the two kinds when both decks need
 * cards, or with the one kind still needed. The two candidate pools are shared across all draws,
 * so a card rejected once is not drawn again.
 */
using System.Linq;
using TC.Data;
using OBDALIA.NBAEngine.Models;
using UnityEngine;
using System.Collections.Generic;
using System;

public class MixedAtLeastOneARD : BaseArenaProtoDeckConstructor
{
    public override Card[] NextChoicesFor(List<PlayerCard> playerDeck, List<ActionCard> actionDeck)
    {
        bool needPlayer = !ValidPlayerDeck(playerDeck);
        bool needAction = !ValidActionDeck(actionDeck);
        // Null signals that both decks are complete and drafting is over.
        if (!needPlayer && !needAction)
        {
            return null;
        }

        List<Card> cardChoices = new List<Card>();
        List<PlayerCard> allPossiblePlayerCards = DataCache.Find<PlayerCard>().ToList();
        List<ActionCard> allPossibleActionCards = DataCache.Find<ActionCard>().ToList();

        if (needPlayer)
        {
            PlayerCard validCard = GetValidPlayerCard(ref allPossiblePlayerCards, cardChoices, playerDeck);
            if (validCard == null)
            {
                Debug.LogError("I did something wrong I got a null action back when I shouldn't");
            }
            cardChoices.Add(validCard);
        }
        if (needAction)
        {
            ActionCard validCard = GetValidActionCard(ref allPossibleActionCards, cardChoices, actionDeck);
            if (validCard == null)
            {
                Debug.LogError("I did something wrong I got a null action back when I shouldn't");
            }
            cardChoices.Add(validCard);
        }

        // The 1000 cap bounds the loop; each pass adds exactly one entry, so it normally ends
        // after one or two passes.
        for (int i = 0; cardChoices.Count < CARD_CHOICE_COUNT && i < 1000; i++)
        {
            bool randomCard = false;

            if (needPlayer && needAction)
            {
                int raw = UnityEngine.Random.Range(0, 2);
                Debug.Log("Val " + raw);
                // Random.Range with int bounds excludes the upper bound, so raw is 0 or 1, and 1
                // picks a player card.
                randomCard = Convert.ToBoolean(raw);
            }
            else if (needPlayer && !needAction)
            {
                randomCard = true;
            }
            else if (needAction && !needPlayer)
            {
                randomCard = false;
            }
            if (randomCard)
            {
                PlayerCard validCard = GetValidPlayerCard(ref allPossiblePlayerCards, cardChoices, playerDeck);
                if (validCard == null)
                {
                    Debug.LogError("I did something wrong I got a null action back when I shouldn't");
                }
                cardChoices.Add(validCard);
            }
            else
            {
                ActionCard validCard = GetValidActionCard(ref allPossibleActionCards, cardChoices, actionDeck);
                if (validCard == null)
                {
                    Debug.LogError("I did something wrong I got a null action back when I shouldn't");
                }
                cardChoices.Add(validCard);
            }
        }

        return cardChoices.ToArray();
    }
}
