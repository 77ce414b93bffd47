using System;
using System.Collections.Generic;
using System.Linq;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;

/// <summary>
/// An arena run: the decks drafted into its collection; wins, losses and retirement come from
/// the arena goal's stats. A run ends when retired, at MAX_LOSSES losses or at MAX_WINS wins.
/// </summary>
public class ArenaSession
{
    public const int MAX_WINS = 12;
    public const int MAX_LOSSES = 3;

    public ArenaSession(string id, DateTime createdAt, PlayerCardDeck playerDeck, ActionCardDeck actionDeck)
    {
        Id = id;
        CreatedAt = createdAt;
        PlayerDeck = playerDeck;
        ActionDeck = actionDeck;
    }

    public string Id { get; private set; }
    public DateTime CreatedAt { get; private set; }
    public PlayerCardDeck PlayerDeck { get; private set; }
    public ActionCardDeck ActionDeck { get; private set; }

    public bool CompleteDecks
    {
        get { return new PlayerCardDeckAudit(PlayerDeck).DeckFull && new ActionCardDeckAudit(ActionDeck).DeckFull; }
    }

    public int WinCount
    {
        get { return Registry.Find<IArenaService>().GetStatValue("match:arena:win"); }
    }

    public int LossCount
    {
        get { return Registry.Find<IArenaService>().GetStatValue("match:arena:loss"); }
    }

    public bool IsRetired
    {
        get { return Registry.Find<IArenaService>().GetStatValue("arena:retired") > 0; }
    }

    public bool Finished
    {
        get { return IsRetired || LossCount >= MAX_LOSSES || WinCount >= MAX_WINS; }
    }

    public class Reward
    {
        public int CurrencyAmount;
        public List<string> Packs = new List<string>();
        public List<string> SingleCards = new List<string>();
    }

    public static class Draft
    {
        public const int CHOICES = 3;

        /// <summary>
        /// Draft settings as stored in the data files.
        /// </summary>
        public class Model
        {
            public string Id { get; set; }
        }

        public class Round
        {
            public int Index;
            public Card[] Cards;
        }

        /// <summary>
        /// Offers CHOICES different cards that fit the roster, or once it is full the playbook; null
        /// when both decks are complete.
        /// </summary>
        public static Round GenerateRound(ArenaSession session)
        {
            IEnumerable<Card> pool;
            if (!new PlayerCardDeckAudit(session.PlayerDeck).DeckFull)
            {
                var items = session.PlayerDeck.Items;
                pool = TC.Data.DataCache.Find<PlayerCard>().Where(c =>
                    (c.Position == Position.FORWARD && items.Count(x => x.Position == Position.FORWARD) < 6) ||
                    (c.Position == Position.GUARD && items.Count(x => x.Position == Position.GUARD) < 4));
            }
            else if (!new ActionCardDeckAudit(session.ActionDeck).DeckFull)
            {
                var items = session.ActionDeck.Items;
                pool = TC.Data.DataCache.Find<ActionCard>().Where(c =>
                    (c.PlayType == PlayType.OFFENSE || c.PlayType == PlayType.DEFENSE) && items.Count(x => x.PlayType == c.PlayType) < 6);
            }
            else
            {
                return null;
            }
            var random = new Random();
            return new Round
            {
                Index = session.PlayerDeck.Items.Count + session.ActionDeck.Items.Count + 1,
                Cards = pool.OrderBy(c => random.Next()).Take(CHOICES).ToArray()
            };
        }
    }
}
