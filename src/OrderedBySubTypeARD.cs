/*
 * Offers three cards at a time for ordered deck building, steering player offers toward guards
 * until that position is full, then forwards, and action offers toward rebound cards, then assist
 * cards. Each offer starts from every cached card of the kind, and the same working list is passed
 * by ref to each pick, so candidates rejected in one pick stay out for the rest of that offer.
 * Deck and addition validity checks and the guard and forward limits are inherited.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TC.Data;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using System;

public class OrderedBySubTypeARD : BaseOrderedTypeARD
{
    protected override Card[] GetPlayerBasedChoices(List<PlayerCard> playerDeck)
    {
        List<Card> choices = new List<Card>();
        List<PlayerCard> possibleChoices = DataCache.Find<PlayerCard>().ToList();

        // Each pass adds one entry, so the loop ends after three passes.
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

    /// <summary>
    /// The needs are computed once because the deck is not changed here. Drawing stops when a card
    /// is accepted, the candidates run out, or the deck is already valid; once guards and forwards
    /// are both full, null is returned.
    /// </summary>
    protected override PlayerCard GetValidPlayerCard(ref List<PlayerCard> possilbeChoices, List<Card> currentChoices, List<PlayerCard> currentDeck)
    {
        PlayerCard choice = null;
        bool stillNeedGuard = !FullPosition(currentDeck, Position.Guard);
        bool stillNeedForward = !FullPosition(currentDeck, Position.Forward);
        while (choice == null && possilbeChoices.Count > 0 && !ValidPlayerDeck(currentDeck))
        {
            List<PlayerCard> pcards = null;
            if (stillNeedGuard)
            {
                // Guards are drawn while guards are not full; only then are forwards drawn.
                pcards = possilbeChoices.FindAll(x => x.Position == Position.Guard);
            }
            else if (stillNeedForward)
            {
                pcards = possilbeChoices.FindAll(x => x.Position == Position.Forward);
            }
            else
            {
                return null;
            }

            // If no candidate of the needed position is left, there is nothing to offer, so no
            // card is returned.
            if (pcards.Count == 0) { return null; }
            PlayerCard card = pcards[UnityEngine.Random.Range(0, pcards.Count)];
            // A candidate the deck can't take, or one already in this offer, is dropped from the
            // working list so it is not drawn again; accepted cards stay, and the Contains check
            // keeps them out of later picks.
            if (ValidPlayerAddition(card, currentDeck) && !currentChoices.Contains(card))
            {
                choice = card;
            }
            else
            {
                possilbeChoices.Remove(card);
            }
        }

        return choice;
    }

    /// <summary>
    /// Mirrors GetValidPlayerCard with rebound cards taking priority over assist cards; returns
    /// null when both are full or none of the needed type remain.
    /// </summary>
    protected override ActionCard GetValidActionCard(ref List<ActionCard> possilbeChoices, List<Card> currentChoices, List<ActionCard> currentDeck)
    {
        ActionCard choice = null;
        bool stillNeedRebound = !FullPlayType(currentDeck, PlayType.Rebound);
        bool stillNeedAssist = !FullPlayType(currentDeck, PlayType.Assist);
        while (choice == null && possilbeChoices.Count > 0 && !ValidActionDeck(currentDeck))
        {
            List<ActionCard> pcards = null;
            if (stillNeedRebound)
            {
                pcards = possilbeChoices.FindAll(x => x.PlayType == PlayType.Rebound);
            }
            else if (stillNeedAssist)
            {
                pcards = possilbeChoices.FindAll(x => x.PlayType == PlayType.Assist);
            }
            else
            {
                return null;
            }

            if (pcards.Count == 0) { return null; }
            ActionCard card = pcards[UnityEngine.Random.Range(0, pcards.Count)];
            if (ValidActionAddition(card, currentDeck) && !currentChoices.Contains(card))
            {
                choice = card;
            }
            else
            {
                possilbeChoices.Remove(card);
            }
        }

        return choice;
    }

    /// <summary>
    /// Full means exactly 4 guards or exactly 6 forwards; any other position never counts as full.
    /// </summary>
    protected bool FullPosition(List<PlayerCard> deck, Position position)
    {
        int count = 0;
        foreach (PlayerCard card in deck)
        {
            if (card.Position == position)
            {
                count++;
            }
        }

        if (position == Position.Guard) { return count == FULL_GUARDS_COUNT; }
        else if (position == Position.Forward) { return count == FULL_FORWARDS_COUNT; }

        return false;
    }

    /// <summary>
    /// Full means exactly six rebound or six assist cards; a count of seven reads as not full, and
    /// other play types are never full.
    /// </summary>
    protected bool FullPlayType(List<ActionCard> deck, PlayType playType)
    {
        int count = 0;
        foreach (ActionCard card in deck)
        {
            if (card.PlayType == playType)
            {
                count++;
            }
        }

        if (playType == PlayType.Rebound) { return count == 6; }
        else if (playType == PlayType.Assist) { return count == 6; }

        return false;
    }
}
