/*
 * Holds the changing state of one two-player game, which GameEngine reads and updates, along with
 * queries derived from it. The offense and defense come from MatchupAssignerRGamePlayerId, and a
 * faceoff's shooter and defender come from the court slots and MatchupPairings. The same state
 * also yields the attempt counts and the meter zone sizes. Load seeds the random state from the
 * game id, and RGamePlayer.Load builds per-game card instances from an account's first decks. Each
 * instance points back to its owner, which the court queries use to tell the sides apart. Buffs
 * are added into the cards' Offense and Defense, so every count and rating reflects them until
 * cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Models;

namespace OBDALIA.NBAEngine.Runtime
{
    /// <summary>
    /// Everything about a game in progress. The matchup assigner is the offense: its court player
    /// at slot i shoots in faceoff i against the defender at slot MatchupPairings[i].
    /// </summary>
    public class GameState
    {
        public string Id { get; set; }
        public GamePhase Phase { get; set; }
        public int Quarter { get; set; }
        public int FaceoffIndex { get; set; }
        /// <summary>
        /// The engine picks by index 0 and 1 and compares two scores, so it expects two players
        /// here.
        /// </summary>
        public List<RGamePlayer> Players { get; set; } = new List<RGamePlayer>();
        public Court Court { get; set; } = new Court();
        public string MatchupAssignerRGamePlayerId { get; set; }
        public string WinnerRGamePlayerId { get; set; }
        public bool LoserConceded { get; set; }
        /// <summary>
        /// Empty until the first quarter; GetPlayersForCurrentFaceoff returns no cards while it is.
        /// </summary>
        public int[] MatchupPairings { get; set; } = new int[0];
        public string StrategyId { get; set; }

        // Progress of the current phase and faceoff.
        public List<string> FinalizedPlayerIds { get; set; } = new List<string>();
        /// <summary>
        /// Ids of players who have played an action card this faceoff; cleared when the card phase
        /// opens.
        /// </summary>
        public List<string> CardPlayedPlayerIds { get; set; } = new List<string>();
        public int ShotsTaken { get; set; }
        public int BlocksTaken { get; set; }
        /// <summary>
        /// Successful blocks this faceoff; BlocksUsed counts those that have stopped a shot, and a
        /// made shot is stopped while BlocksUsed is below BlocksMade.
        /// </summary>
        public int BlocksMade { get; set; }
        public int BlocksUsed { get; set; }

        /// <summary>
        /// State of the game's random numbers, seeded from the game id.
        /// </summary>
        public uint Seed { get; set; }

        /// <summary>
        /// Both counts read the buffed stats of the current faceoff's players.
        /// </summary>
        public int ShotCount { get { return GetShotCountForFaceoffIndex(FaceoffIndex); } }
        public int BlockCount { get { return GetBlockCountForFaceoffIndex(FaceoffIndex); } }
        public RGamePlayer OffensePlayer { get { return GetGamePlayerById(MatchupAssignerRGamePlayerId); } }
        /// <summary>
        /// The defense is whichever player is not the assigner.
        /// </summary>
        public RGamePlayer DefensePlayer { get { return Players.FirstOrDefault(x => x.Id != MatchupAssignerRGamePlayerId); } }

        public void Load(string gameId, RGamePlayer player1, RGamePlayer player2)
        {
            Id = gameId;
            Players = new List<RGamePlayer> { player1, player2 };
            // Each character is XORed in and multiplied with uint wrapping, so the same game id
            // always gives the same starting seed.
            Seed = 2166136261;
            foreach (var c in gameId)
                Seed = (Seed ^ c) * 16777619;
        }

        public RGamePlayer GetGamePlayerById(string id)
        {
            return Players.FirstOrDefault(x => x.Id == id);
        }

        public RActionCardInstance GetRActionCardInstanceById(string id)
        {
            return Players.SelectMany(x => x.ActionCards).FirstOrDefault(x => x.Id == id);
        }

        public RPlayerCardInstance GetShooter(int faceoffIndex)
        {
            return Court.GetPlayerAtSlot(OffensePlayer, faceoffIndex);
        }

        public RPlayerCardInstance GetDefender(int faceoffIndex)
        {
            // MatchupPairings maps a faceoff index to the defender's slot index.
            return Court.GetPlayerAtSlot(DefensePlayer, MatchupPairings[faceoffIndex]);
        }

        public IEnumerable<RPlayerCardInstance> GetPlayersForCurrentFaceoff()
        {
            if (MatchupPairings.Length == 0)
                return Enumerable.Empty<RPlayerCardInstance>();
            return new[] { GetShooter(FaceoffIndex), GetDefender(FaceoffIndex) };
        }

        public int GetShotCountForFaceoffIndex(int faceoffIndex)
        {
            // At least one attempt: a buffed Offense of 0 or below still gives 1 shot, and 4 gives
            // 4.
            return Math.Max(1, GetShooter(faceoffIndex).Offense);
        }

        public int GetBlockCountForFaceoffIndex(int faceoffIndex)
        {
            return Math.Max(1, GetDefenseRating(faceoffIndex));
        }

        /// <summary>
        /// Man-to-man: the paired defender's Defense; zone: the rounded mean Defense of the five
        /// defenders on court.
        /// </summary>
        public int GetDefenseRating(int faceoffIndex)
        {
            if (StrategyId == DefenseChoseStrategy.MAN_TO_MAN)
                return GetDefender(faceoffIndex).Defense;
            var defenders = Court.Slots.Where(x => x.Card.Player.Id != MatchupAssignerRGamePlayerId).ToList();
            // Zone averages every non-offense court card: Defense 3, 4, 5, 5 and 5 average 4.4,
            // which rounds to 4.
            return (int)Math.Round(defenders.Average(x => x.Card.Defense), MidpointRounding.AwayFromZero);
        }

        public MeterMeta GetMeterDataForFaceoffIndex(int faceoffIndex, MeterDetails details = null)
        {
            details = details ?? new MeterDetails();
            var shooter = GetShooter(faceoffIndex);
            // Scales the rating into 0 to 1. With the defaults, rating 4 gives (4 − 1) / 9 ≈ 0.33
            // and a block zone of 0.05 + 0.33 × 0.03 ≈ 0.06; rating 12 clamps to 1, giving 0.08.
            var defense = (GetDefenseRating(faceoffIndex) - details.MinDefense) / (float)(details.MaxDefense - details.MinDefense);
            return new MeterMeta
            {
                OffenseNormalRange = new MeterRange { Range = shooter.TwoPointRange },
                OffenseBonusRange = new MeterRange { Range = Math.Clamp(shooter.ThreePointRange, details.MinOffenseBonusRange, details.MaxOffenseBonusRange) },
                DefenseNormalRange = new MeterRange { Range = details.MinDefenseNormalRange + Math.Clamp(defense, 0f, 1f) * (details.MaxDefenseNormalRange - details.MinDefenseNormalRange) }
            };
        }
    }

    public class Court
    {
        public List<CourtSlot> Slots { get; set; } = new List<CourtSlot>();

        public RPlayerCardInstance GetPlayerAtSlot(RGamePlayer player, int slot)
        {
            // Needs both the index and the owner, because both players' cards use indexes 0 to 4.
            return Slots.FirstOrDefault(x => x.Index == slot && x.Card.Player.Id == player.Id)?.Card;
        }

        public CourtSlot GetSlotForPlayerCardInstance(RPlayerCardInstance card)
        {
            return Slots.FirstOrDefault(x => x.Card.Id == card.Id);
        }
    }

    public class CourtSlot
    {
        public int Index { get; set; }
        public RPlayerCardInstance Card { get; set; }
    }

    public class RGamePlayer
    {
        public string Id { get; set; }
        /// <summary>
        /// The account id.
        /// </summary>
        public string PlayerId { get; set; }
        public string Name { get; set; }
        public bool IsAI { get; set; }
        public int Score { get; set; }
        public RPlayerDeck PlayerDeck { get; set; }
        /// <summary>
        /// The action deck in draw order, each card with its location.
        /// </summary>
        public List<RActionCardInstance> ActionCards { get; set; }
        /// <summary>
        /// Builds a new lazy filter on each read, so it reflects location changes made before it is
        /// enumerated.
        /// </summary>
        public RActionHand ActionHand { get { return new RActionHand { Items = ActionCards.Where(x => x.Location == CardLocation.RHand) }; } }

        /// <summary>
        /// Takes the player's first player deck and first action deck.
        /// </summary>
        public void Load(GamePlayer player)
        {
            // A new random id per load; the engine finds players by this id, not the account id.
            Id = Guid.NewGuid().ToString();
            PlayerId = player.Id;
            Name = player.Name;
            IsAI = player.IsAI;
            // Only the first player deck and the first action deck are used.
            var deck = player.PlayerDecks[0];
            PlayerDeck = new RPlayerDeck { Deck = deck, Items = deck.Items.Select(x => new RPlayerCardInstance { Id = x.Id, CardIds = x.CardIds, Player = this }).ToList() };
            ActionCards = player.ActionDecks[0].Items.Select(x => new RActionCardInstance { Id = x.Id, CardIds = x.CardIds, Player = this }).ToList();
        }
    }

    public class RPlayerDeck
    {
        public PlayerCardDeck Deck { get; set; }
        public List<RPlayerCardInstance> Items { get; set; }
    }

    public class RActionHand
    {
        public IEnumerable<RActionCardInstance> Items { get; set; }
    }

    /// <summary>
    /// A stat change on a player card that lasts until the quarter ends.
    /// </summary>
    public class Buff
    {
        public BuffType Type { get; set; }
        public int Amount { get; set; }
    }

    public class RPlayerCardInstance : PlayerCardInstance
    {
        public RGamePlayer Player { get; set; }
        public List<Buff> Buffs { get; set; } = new List<Buff>();

        /// <summary>
        /// Base stat plus matching buffs: base 5 with +2 and −1 offense buffs gives 6.
        /// </summary>
        public override int Offense { get { return base.Offense + Buffs.Where(x => x.Type == BuffType.OFFENSIVE_STAT).Sum(x => x.Amount); } }
        public override int Defense { get { return base.Defense + Buffs.Where(x => x.Type == BuffType.DEFENSIVE_STAT).Sum(x => x.Amount); } }
        public bool IsOffenseBuffed { get { return Buffs.Any(x => x.Type == BuffType.OFFENSIVE_STAT); } }
        public bool IsDefenseBuffed { get { return Buffs.Any(x => x.Type == BuffType.DEFENSIVE_STAT); } }

        public CardLocation GetLocation(GameState state)
        {
            // Derived from the court slots each time; a card on no slot counts as benched.
            return state.Court.GetSlotForPlayerCardInstance(this) != null ? CardLocation.Court : CardLocation.Bench;
        }
    }

    public class RActionCardInstance : ActionCardInstance
    {
        public RGamePlayer Player { get; set; }
        /// <summary>
        /// Deck is the enum's first member, so new instances start in Deck.
        /// </summary>
        public CardLocation Location { get; set; }
    }
}
