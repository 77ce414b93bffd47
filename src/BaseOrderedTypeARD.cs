/*
 * Offers choices in a fixed order: player-based choices from the subclass until the player deck is
 * complete, then action-based choices until the action deck is complete, and null once both are.
 */
using System.Collections.Generic;
using TC.Data;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using UnityEngine;

public abstract class BaseOrderedTypeARD : BaseArenaProtoDeckConstructor
{
    protected abstract Card[] GetPlayerBasedChoices(List<PlayerCard> playerDeck);
    protected abstract Card[] GetActionBasedChoices(List<ActionCard> actionDeck);

    public override Card[] NextChoicesFor(List<PlayerCard> playerDeck, List<ActionCard> actionDeck)
    {
        bool needPlayer = !ValidPlayerDeck(playerDeck);
        bool needAction = !ValidActionDeck(actionDeck);

        var cardChoices = new List<Card>();
        if (needPlayer)
        {
            return GetPlayerBasedChoices(playerDeck);
        }
        else if (needAction)
        {
            return GetActionBasedChoices(actionDeck);
        }
        return null;
    }
}
