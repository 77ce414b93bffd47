/*
 * Builds three-card player or action offers from every cached card of the kind, drawing each pick
 * with the inherited picker methods rather than the position and play-type ordering that
 * OrderedBySubTypeARD adds.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TC.Data;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using System;

public class OrderedFullRandomARD : BaseOrderedTypeARD
{
    protected override Card[] GetPlayerBasedChoices(List<PlayerCard> playerDeck)
    {
        List<Card> choices = new List<Card>();
        // The working list is passed by ref to each pick, so any removals the picker makes carry
        // over to the rest of this offer.
        List<PlayerCard> possibleChoices = DataCache.Find<PlayerCard>().ToList();

        for (int x = 0; choices.Count < 3 && x < 1000; x++)
        {
            PlayerCard card = GetValidPlayerCard(ref possibleChoices, choices, playerDeck);
            if (card == null) { Debug.LogError("I did something wrong I got a null player back when I shouldn't"); }
            choices.Add(card);
        }

        return choices.ToArray();
    }

    protected override Card[] GetActionBasedChoices(List<ActionCard> actionDeck)
    {
        List<Card> choices = new List<Card>();
        List<ActionCard> possibleChoices = DataCache.Find<ActionCard>().ToList();

        for (int x = 0; choices.Count < 3 && x < 1000; x++)
        {
            ActionCard card = GetValidActionCard(ref possibleChoices, choices, actionDeck);
            if (card == null) { Debug.LogError("I did something wrong I got a null action back when I shouldn't"); }
            choices.Add(card);
        }

        return choices.ToArray();
    }
}
