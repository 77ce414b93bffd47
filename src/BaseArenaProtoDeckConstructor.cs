/*
 * Shared rules for drafting decks: a player deck is complete at 10 cards with 6 forwards and 4
 * guards, and an action deck at 12 cards with 6 offense and 6 defense. Subclasses implement
 * NextChoicesFor using the validity checks and the two GetValid helpers, which draw random cards
 * from a pool until one fits the deck and is not already offered. The helpers shrink the pool
 * passed by ref, so a caller that reuses the same list across draws never redraws a card that was
 * rejected.
 */
using System.Collections.Generic;
using System.Linq;
using TC.Data;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using UnityEngine;

public abstract class BaseArenaProtoDeckConstructor : BaseService, IArenaProtoDeckConstructor
{
    public const int CARD_CHOICE_COUNT = 3;
    public const int FULL_PLAYER_DECK_SIZE = 10;
    public const int FULL_ACTION_DECK_SIZE = 12;
    public const int FULL_FORWARDS_COUNT = 6;
    public const int FULL_GUARDS_COUNT = 4;
    public const int FULL_OFFENSE_COUNT = 6;
    public const int FULL_DEFENSE_COUNT = 6;

    [ObjectRegistryDependency]
    protected IStaticDataService _staticDataService;

    public abstract Card[] NextChoicesFor(List<PlayerCard> playerDeck, List<ActionCard> actionDeck);

    public virtual bool ValidPlayerDeck(List<PlayerCard> deck)
    {
        int forwards = 0;
        int guards = 0;
        foreach (PlayerCard card in deck)
        {
            if (card.Position == Position.FORWARD)
            {
                forwards++;
            }
            else if (card.Position == Position.GUARD)
            {
                guards++;
            }
        }

        // All three must hold; for example 10 cards with 7 forwards and 3 guards fails. Cards of
        // any other position count toward the size only.
        var correctSize = deck.Count == FULL_PLAYER_DECK_SIZE;
        var correctForwards = forwards == FULL_FORWARDS_COUNT;
        var correctGuards = guards == FULL_GUARDS_COUNT;
        return correctSize && correctForwards && correctGuards;
    }

    public bool ValidActionDeck(List<ActionCard> deck)
    {
        int offense = 0;
        int defense = 0;
        foreach (ActionCard card in deck)
        {
            if (card.PlayType == PlayType.OFFENSE)
            {
                offense++;
            }
            else if (card.PlayType == PlayType.DEFENSE)
            {
                defense++;
            }
        }

        var correctSize = deck.Count == FULL_ACTION_DECK_SIZE;
        var validOffense = offense == FULL_OFFENSE_COUNT;
        var validDefense = defense == FULL_DEFENSE_COUNT;
        return correctSize && validOffense && validDefense;
    }

    protected virtual bool ValidPlayerAddition(PlayerCard cardInQuestion, List<PlayerCard> deck)
    {
        int forwards = 0;
        int guards = 0;
        foreach (PlayerCard card in deck)
        {
            if (card.Position == Position.FORWARD)
            {
                forwards++;
            }
            else if (card.Position == Position.GUARD)
            {
                guards++;
            }
        }

        // A deck of 10 or more cards accepts no further card.
        var size = deck.Count >= FULL_PLAYER_DECK_SIZE;
        var correctForwards = forwards == FULL_FORWARDS_COUNT;
        var correctGuards = guards == FULL_GUARDS_COUNT;
        var checkForwards = cardInQuestion.Position == Position.FORWARD;
        var checkGuards = cardInQuestion.Position == Position.GUARD;

        // A card fits if the deck has room and its position count is not exactly at its target;
        // for example, with 6 forwards and 2 guards a guard fits and a forward does not. A card of
        // neither position never fits.
        return !size && ((checkForwards && !correctForwards) || (checkGuards && !correctGuards));
    }

    protected virtual bool ValidActionAddition(ActionCard cardInQuestion, List<ActionCard> deck)
    {
        int offense = 0;
        int defense = 0;
        foreach (ActionCard card in deck)
        {
            if (card.PlayType == PlayType.OFFENSE)
            {
                offense++;
            }
            else if (card.PlayType == PlayType.DEFENSE)
            {
                defense++;
            }
        }

        var size = deck.Count >= FULL_ACTION_DECK_SIZE;
        var correctOffense = offense == FULL_OFFENSE_COUNT;
        var correctDefense = defense == FULL_DEFENSE_COUNT;
        var checkOffense = cardInQuestion.PlayType == PlayType.OFFENSE;
        var checkDefense = cardInQuestion.PlayType == PlayType.DEFENSE;

        // Same rule for action cards: with 6 offense and 3 defense, only a defense card fits.
        return !size && ((checkOffense && !correctOffense) || (checkDefense && !correctDefense));
    }

    protected virtual PlayerCard GetValidPlayerCard(ref List<PlayerCard> possilbeChoices, List<Card> currentChoices, List<PlayerCard> currentDeck)
    {
        PlayerCard validCard = null;
        // Returns null at once when the deck is already complete or the pool is empty, so callers
        // get null in those cases.
        while (validCard == null && possilbeChoices.Count > 0 && !ValidPlayerDeck(currentDeck))
        {
            PlayerCard randomCard = possilbeChoices[Random.Range(0, possilbeChoices.Count)];
            // A card that is already among the current choices is dropped from the pool, so the
            // same card is not offered twice.
            if (ValidPlayerAddition(randomCard, currentDeck) && !currentChoices.Contains(randomCard))
            {
                validCard = randomCard;
            }
            else
            {
                // Each pass either returns a card or shrinks the pool, so the loop always ends.
                possilbeChoices.Remove(randomCard);
            }
        }
        return validCard;
    }

    protected virtual ActionCard GetValidActionCard(ref List<ActionCard> possilbeChoices, List<Card> currentChoices, List<ActionCard> currentDeck)
    {
        ActionCard validCard = null;
        while (validCard == null && possilbeChoices.Count > 0 && !ValidActionDeck(currentDeck))
        {
            ActionCard randomCard = possilbeChoices[Random.Range(0, possilbeChoices.Count)];
            if (ValidActionAddition(randomCard, currentDeck) && !currentChoices.Contains(randomCard))
            {
                validCard = randomCard;
            }
            else
            {
                possilbeChoices.Remove(randomCard);
            }
        }
        return validCard;
    }
}
