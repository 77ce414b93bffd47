/*
 * Reads the player's action and player cards as instances, distinct cards, per-card counts and
 * decks synchronously, while deck creation and updates return IAsyncOp results. Each instance
 * getter has an overload that takes card references.
 */
using System.Collections.Generic;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

/// <summary>
/// Interface for accessing player deck data.
/// </summary>
public interface IDeckService : IObjectRegistryClient, IService
{
    ActionCardInstance[] GetActionCardInstances();
    ActionCardInstance[] GetActionCardInstances(CardReference[] cardRefs);

    PlayerCardInstance[] GetPlayerCardInstances();
    PlayerCardInstance[] GetPlayerCardInstances(CardReference[] cardRefs);

    ActionCard[] GetAllActionCards();
    PlayerCard[] GetAllPlayerCards();

    Dictionary<ActionCard, int> GetActionCardCounts();
    Dictionary<PlayerCard, int> GetPlayerCardCounts();

    ActionCardDeck[] GetActionCardDecks();
    PlayerCardDeck[] GetPlayerCardDecks();

    ActionCardDeck GetActionCardDeck(string id);
    PlayerCardDeck GetPlayerCardDeck(string id);

    IAsyncOp<ActionCardDeck> CreateActionCardDeck(string name);
    /// <summary>
    /// Creating a player deck needs a team id; action decks take only a name.
    /// </summary>
    IAsyncOp<PlayerCardDeck> CreatePlayerCardDeck(string name, string teamId);

    IAsyncOp<ActionCardDeck> UpdateActionCardDeck(ActionCardDeck deck);
    IAsyncOp<PlayerCardDeck> UpdatePlayerCardDeck(PlayerCardDeck deck);
}
