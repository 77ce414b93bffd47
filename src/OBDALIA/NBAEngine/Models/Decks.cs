/*
 * Models the cards a player owns, the decks built from them and the GamePlayer bundle a game
 * receives. Card instances hold only an Id and card ids; every stat is looked up through the card
 * service from CardIds[0] each time it is read. Decks hold lists of instances, and the two audit
 * classes check a deck's makeup. A roster is full at exactly 6 forwards and 4 guards, and a
 * playbook at exactly 6 offense and 6 defense cards. GamePlayer keeps its decks in arrays and
 * builds a new array on each add or update.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OBDALIA.NBAEngine.Models
{
    /// <summary>
    /// An owned copy of a card; CardIds[0] names the card, resolved through the card service.
    /// </summary>
    public abstract class CardInstance<TCard> where TCard : Card
    {
        public string Id { get; set; }
        public string[] CardIds { get; set; }
        /// <summary>
        /// Looked up on every read, not cached; a null CardIds or an empty one throws here, and
        /// every forwarding property below goes through this.
        /// </summary>
        public TCard Card { get { return Services.Services.CardService.GetCard<TCard>(CardIds[0]); } }

        public string Name { get { return Card.Name; } }
        public int Cost { get { return Card.Cost; } }
        public string Description { get { return Card.Description; } }
        public int Rarity { get { return Card.Rarity; } }
        public string SetId { get { return Card.SetId; } }
        public string Media { get { return Card.Media; } }

        // One owned copy, however often the deck service builds it (the deck manager looks its local deck up in fresh lists).
        public override bool Equals(object obj) { return obj is CardInstance<TCard> other && other.Id == Id; }
        /// <summary>
        /// Hashes only Id, matching Equals; instances with a null Id hash to 0 and compare equal to
        /// each other.
        /// </summary>
        public override int GetHashCode() { return Id == null ? 0 : Id.GetHashCode(); }
    }

    public class PlayerCardInstance : CardInstance<PlayerCard>, IPlayerCardData
    {
        public string DisplayName { get { return Card.DisplayName; } }
        public string TeamId { get { return Card.TeamId; } }
        public Position Position { get { return Card.Position; } }
        /// <summary>
        /// Virtual so a subclass can report values other than the card's base numbers.
        /// </summary>
        public virtual int Offense { get { return Card.Offense; } }
        public virtual int Defense { get { return Card.Defense; } }
        public float TwoPointRange { get { return Card.TwoPointRange; } }
        public float ThreePointRange { get { return Card.ThreePointRange; } }
        public float DefenseRange { get { return Card.DefenseRange; } }
    }

    public class ActionCardInstance : CardInstance<ActionCard>, IActionCardData
    {
        public PlayType PlayType { get { return Card.PlayType; } }
        public string Effect { get { return Card.Effect; } }
    }

    public abstract class CardDeck<TInstance, TCard> where TInstance : CardInstance<TCard> where TCard : Card
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public List<TInstance> Items { get; set; } = new List<TInstance>();

        public void Load(List<TInstance> items)
        {
            // Keeps the caller's list itself, so later changes to it show in the deck.
            Items = items;
        }
    }

    /// <summary>
    /// A roster: 10 players, 6 forwards and 4 guards, for the team TeamId.
    /// </summary>
    public class PlayerCardDeck : CardDeck<PlayerCardInstance, PlayerCard>
    {
        public string TeamId { get; set; }
    }

    /// <summary>
    /// A playbook: 12 action cards, 6 offense and 6 defense.
    /// </summary>
    public class ActionCardDeck : CardDeck<ActionCardInstance, ActionCard>
    {
    }

    public class PlayerCardDeckAudit
    {
        public bool DeckFull { get; private set; }

        public PlayerCardDeckAudit(PlayerCardDeck deck)
        {
            // Counts must be exact: 7 forwards with 4 guards gives false. Cards of other positions
            // are not counted.
            DeckFull = deck.Items.Count(x => x.Position == Position.FORWARD) == 6 && deck.Items.Count(x => x.Position == Position.GUARD) == 4;
        }
    }

    public class ActionCardDeckAudit
    {
        public bool DeckFull { get; private set; }

        public ActionCardDeckAudit(ActionCardDeck deck)
        {
            // Exact counts as well: 6 offense with 5 defense gives false, and other play types are
            // not counted.
            DeckFull = deck.Items.Count(x => x.PlayType == PlayType.OFFENSE) == 6 && deck.Items.Count(x => x.PlayType == PlayType.DEFENSE) == 6;
        }
    }

    public class CardInstanceList<TInstance>
    {
        public List<TInstance> Items { get; set; } = new List<TInstance>();
    }

    /// <summary>
    /// A player as a game receives it: the account, its decks and its cards.
    /// </summary>
    public class GamePlayer
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsAI { get; set; }
        /// <summary>
        /// The deck and card collections start empty, never null, so the add and update methods
        /// work on a fresh player.
        /// </summary>
        public ActionCardDeck[] ActionDecks { get; set; } = new ActionCardDeck[0];
        public PlayerCardDeck[] PlayerDecks { get; set; } = new PlayerCardDeck[0];
        public CardInstanceList<PlayerCardInstance> PlayerCards { get; set; } = new CardInstanceList<PlayerCardInstance>();
        public CardInstanceList<ActionCardInstance> ActionCards { get; set; } = new CardInstanceList<ActionCardInstance>();

        public GamePlayer()
        {
        }

        public GamePlayer(string accountId, string name)
        {
            Id = accountId;
            Name = name;
        }

        public static GamePlayer New()
        {
            // Creates a player with a new random GUID as Id and no name.
            return new GamePlayer(Guid.NewGuid().ToString(), null);
        }

        public void AddActionDeck(ActionCardDeck deck)
        {
            // Builds a new array on each call; a deck whose Id is already present is added again.
            ActionDecks = ActionDecks.Append(deck).ToArray();
        }

        public void AddPlayerDeck(PlayerCardDeck deck)
        {
            PlayerDecks = PlayerDecks.Append(deck).ToArray();
        }

        public void UpdateActionDeck(ActionCardDeck deck)
        {
            // Replaces every entry with the same Id; when none matches, the array is rebuilt
            // unchanged and the deck is not added.
            ActionDecks = ActionDecks.Select(x => x.Id == deck.Id ? deck : x).ToArray();
        }

        public void UpdatePlayerDeck(PlayerCardDeck deck)
        {
            PlayerDecks = PlayerDecks.Select(x => x.Id == deck.Id ? deck : x).ToArray();
        }
    }
}
