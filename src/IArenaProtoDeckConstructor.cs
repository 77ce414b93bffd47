using System.Collections.Generic;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

/// <summary>
/// Interface for accessing the Prototype Deck Constructor
/// </summary>
public interface IArenaProtoDeckConstructor : IObjectRegistryClient, IService
{
    /// <summary>
    /// Gets the next cards for the prototype deck using the current decks and the algorithm
    /// </summary>
    /// <param name="playerDeck">The current player card selections for the prototype deck</param>
    /// <param name="actionDeck">The current action card selections for the prototype deck</param>
    /// <returns>Returns the suggested cards of the next type needed for the prototype deck</returns>
    Card[] NextChoicesFor(List<PlayerCard> playerDeck, List<ActionCard> actionDeck);

    /// <summary>
    /// Determine whether or not the current player deck for the prototype is valid
    /// </summary>
    /// <param name="playerDeck"></param>
    /// <returns>True if the deck is ready to become a PlayerDeck</returns>
    bool ValidPlayerDeck(List<PlayerCard> playerDeck);

    /// <summary>
    /// Determine whether or not the current action deck for the prototype is valid
    /// </summary>
    /// <param name="actionDeck"></param>
    /// <returns>True if the deck is ready to become a ActionDeck</returns>
    bool ValidActionDeck(List<ActionCard> actionDeck);
}
