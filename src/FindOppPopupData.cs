/*
 * Holds matchmaking input: the game type, an optional challenge to accept or opponent to
 * challenge, and the chosen action and player decks.
 */
using TC.CCGEngine.Models;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.NBAEngine.Models;
using UnityEngine;

public class FindOppPopupData
{
    public GameType GameType { get; protected set; }

    public FindOppPopupData(GameType gameType)
    {
        GameType = gameType;
    }

    public string OpponentId { get; protected set; }
    public Challenge PendingChallenge { get; protected set; }
    public ActionCardDeck ActionDeck { get; set; }
    public PlayerCardDeck PlayerDeck { get; set; }

    /// <summary>
    /// Null when no deck has been set, so match requests then carry a null deck id instead of
    /// failing here.
    /// </summary>
    public string ActionDeckId { get { return ActionDeck != null ? ActionDeck.Id : null; } }
    public string PlayerDeckId { get { return PlayerDeck != null ? PlayerDeck.Id : null; } }

    /// <summary>
    /// A challenge, whether accepted or sent, is always played as a scrimmage.
    /// </summary>
    public FindOppPopupData(Challenge challenge)
        : this(GameType.SCRIMMAGE)
    {
        PendingChallenge = challenge;
    }

    public FindOppPopupData(string opponentId)
        : this(GameType.SCRIMMAGE)
    {
        OpponentId = opponentId;
    }

}
