/*
 * Runs a two-player card game as a phase state machine over a GameState it shares with its caller.
 * ProcessAction checks an action against the state's quarter, faceoff and phase, passes it to a
 * handler, and records any rejection in HasError and Error instead of throwing. Handlers change
 * the state and report each change through Emit to the receiver given with the current action.
 * Finalize, Block and Shoot call TryAdvance, which moves to the next phase once that phase's
 * finish condition holds; StartGame, StartQuarter and EndFaceoff run from there. Shuffles and
 * random jump balls come from Random, whose only state is GameState.Seed.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Events.Abilities;
using OBDALIA.NBAEngine.Models;

namespace OBDALIA.NBAEngine.Runtime
{
    /// <summary>
    /// Applies one player action to the state it was given and reports what happened as events.
    /// A phase ends once both players have finalized it; the defense's and offense's meter phases
    /// end once the acting side has finalized and used all its attempts.
    /// Per quarter: new lineups and matchups, the defense's strategy, then five faceoffs of cards,
    /// blocks, shots and the faceoff's end. Each successful block stops one made shot.
    /// </summary>
    public class GameEngine
    {
        /// <summary>
        /// Also the number of court slots per player and the size of each quarter's lineup.
        /// </summary>
        const int FACEOFFS = 5;
        /// <summary>
        /// Cards dealt per side at game start; afterwards each played card is followed by one draw
        /// of the same side while the deck still has one.
        /// </summary>
        const int HAND_SIZE = 3;

        /// <summary>
        /// Changed in place, so the caller sees every change on its own object.
        /// </summary>
        readonly GameState _state;
        readonly GameEngineDirectives _directives;
        /// <summary>
        /// Replaced on every ProcessAction call, so events go to the receiver of the action being
        /// processed; when it is null, events are dropped.
        /// </summary>
        IEngineEventReceivable _receiver;

        /// <summary>
        /// Nothing in this class clears HasError once set; Error holds the latest rejection as the
        /// action's string form, a colon and the reason.
        /// </summary>
        public bool HasError { get; private set; }
        public string Error { get; private set; }

        public GameEngine(GameState state, GameEngineDirectives directives)
        {
            _state = state;
            _directives = directives ?? new GameEngineDirectives();
        }

        public MeterMeta GetMeterDataForFaceoffIndex(int index)
        {
            return _state.GetMeterDataForFaceoffIndex(index, _directives.MeterDetails);
        }

        /// <summary>
        /// Waits while the receiver is still playing back earlier events, then applies the action.
        /// </summary>
        public void ProcessAction(NBAPlayerAction action, IEngineEventReceivable receiver)
        {
            _receiver = receiver;
            // Polls the receiver and sleeps the calling thread until it reports no remaining time,
            // so this call blocks its caller.
            for (int wait; receiver != null && (wait = receiver.GetMillisecondsToSleep()) > 0;)
                Thread.Sleep(wait);
            // Looks the player up by the per-game id, not the account id.
            var player = _state.GetGamePlayerById(action.RGamePlayerId);
            string error;
            if (player == null)
                error = "unknown player";
            else if (_state.Phase == GamePhase.GameEnd)
                error = "the game is over";
            else if (action is PlayerConceded)
                error = EndGame(Opponent(player), true);
            else if (action.Quarter != _state.Quarter || action.FaceoffIndex != _state.FaceoffIndex || action.Phase != _state.Phase)
                // A finalize or strategy for a phase that ended without it changes nothing.
                error = action is EndTurn || action is DefenseChoseStrategy ? null : "the action's phase is over";
            else if (action is EndTurn)
                error = Finalize(player);
            else if (action is PlayActionCard)
                error = PlayCard(player, ((PlayActionCard)action).RActionCardInstanceId);
            else if (action is AttemptShot)
                error = Shoot(player, ((AttemptShot)action).Hit);
            else if (action is AttemptBlock)
                error = Block(player, ((AttemptBlock)action).Hit);
            else if (action is DefenseChoseStrategy)
                error = ChooseStrategy(player, ((DefenseChoseStrategy)action).StrategyId);
            else
                error = "unknown action";

            // Only a rejection is recorded; an accepted action leaves HasError and Error as they
            // were.
            if (error != null)
            {
                HasError = true;
                Error = action + ": " + error;
            }
        }

        string Finalize(RGamePlayer player)
        {
            // A repeated finalize is not added twice, but TryAdvance still runs, so it can still
            // complete a meter phase.
            if (!_state.FinalizedPlayerIds.Contains(player.Id))
                _state.FinalizedPlayerIds.Add(player.Id);
            TryAdvance();
            return null;
        }

        void TryAdvance()
        {
            // The state's own list, so the Clear below empties it for the next phase.
            var done = _state.FinalizedPlayerIds;
            bool ready;
            // Meter phases wait only for the acting side. With BlockCount 3, the defense must
            // finalize and have taken 3 blocks, in either order, because Block also calls
            // TryAdvance.
            if (_state.Phase == GamePhase.Defense)
                ready = done.Contains(_state.DefensePlayer.Id) && _state.BlocksTaken >= _state.BlockCount;
            else if (_state.Phase == GamePhase.Offense)
                ready = done.Contains(_state.OffensePlayer.Id) && _state.ShotsTaken >= _state.ShotCount;
            else
                ready = _state.Players.All(x => done.Contains(x.Id));
            if (!ready)
                return;

            // Cleared before the transition so the next phase starts with no one finalized; phases
            // without a case here keep their phase after the clear.
            done.Clear();
            switch (_state.Phase)
            {
                case GamePhase.Setup:
                    StartGame();
                    break;
                case GamePhase.JumpBall:
                    StartQuarter(1);
                    break;
                case GamePhase.PrepMatchup:
                    SetPhase(GamePhase.AdvanceFaceoff);
                    break;
                case GamePhase.AdvanceFaceoff:
                    // Per-faceoff counters reset when the card phase opens, so blocks made in this
                    // faceoff only stop shots of this faceoff.
                    _state.CardPlayedPlayerIds.Clear();
                    _state.ShotsTaken = _state.BlocksTaken = _state.BlocksMade = _state.BlocksUsed = 0;
                    SetPhase(GamePhase.Faceoff);
                    Emit(new ActionablePlayersChanged());
                    break;
                case GamePhase.Faceoff:
                    SetPhase(GamePhase.Defense);
                    break;
                case GamePhase.Defense:
                    SetPhase(GamePhase.Offense);
                    break;
                case GamePhase.Offense:
                    SetPhase(GamePhase.Play);
                    break;
                case GamePhase.Play:
                    EndFaceoff();
                    break;
            }
        }

        /// <summary>
        /// Shuffles the action decks, deals each player three cards of each side and has the jump
        /// ball decide the first offense.
        /// </summary>
        void StartGame()
        {
            foreach (var player in _state.Players)
            {
                var cards = player.ActionCards;
                // Walks from the end, swapping each card with a random one at or below its index;
                // the list order is then the draw order.
                for (int i = cards.Count - 1; i > 0; i--)
                {
                    int j = Random(i + 1);
                    var card = cards[i];
                    cards[i] = cards[j];
                    cards[j] = card;
                }
                // Alternate draws give three cards of each side when the deck has them; a side
                // that runs out gets fewer.
                for (int i = 0; i < HAND_SIZE; i++)
                {
                    Draw(player, PlayType.Offense);
                    Draw(player, PlayType.Defense);
                }
            }

            // Falls back to the first player when both are AI.
            var human = _state.Players.FirstOrDefault(x => !x.IsAI) ?? _state.Players[0];
            // The matchup assigner is the offense, as SideOf and OffensePlayer read it.
            switch (_directives.FirstToPlay)
            {
                case GameEngineDirectives.JumpballWinner.SELF:
                case GameEngineDirectives.JumpballWinner.PLAYER:
                    _state.MatchupAssignerRGamePlayerId = human.Id;
                    break;
                case GameEngineDirectives.JumpballWinner.OPPONENT:
                    _state.MatchupAssignerRGamePlayerId = Opponent(human).Id;
                    break;
                default:
                    // Random(2) yields index 0 or 1.
                    _state.MatchupAssignerRGamePlayerId = _state.Players[Random(2)].Id;
                    break;
            }
            SetPhase(GamePhase.JumpBall);
            Emit(new JumpBall());
        }

        /// <summary>
        /// Possession alternates each quarter. Buffs end, the next five players of each roster take
        /// the court, faceoff i pairs the two slot-i players, and the defense starts in zone.
        /// </summary>
        void StartQuarter(int quarter)
        {
            // From quarter 2 on, the previous defense becomes the offense, so the jump ball's
            // winner attacks in quarters 1, 3 and any later odd quarter.
            if (quarter > 1)
                _state.MatchupAssignerRGamePlayerId = _state.DefensePlayer.Id;
            _state.Quarter = quarter;
            _state.FaceoffIndex = 0;
            _state.StrategyId = DefenseChoseStrategy.ZONE;

            // Every buff is collected as a BuffRemoved effect before it is cleared, so NewQuarter
            // can report each one that ends.
            var removed = new List<AbilityEffect>();
            foreach (var card in _state.Players.SelectMany(x => x.PlayerDeck.Items))
            {
                removed.AddRange(card.Buffs.Select(x => new BuffRemoved { TargetRPlayerCardInstanceId = card.Id, Type = x.Type, Amount = x.Amount }));
                card.Buffs.Clear();
            }
            Emit(new NewQuarter { Quarter = quarter, DebuffEffects = removed });

            foreach (var player in _state.Players)
            {
                var roster = player.PlayerDeck.Items;
                // Takes roster indexes (quarter − 1) × 5 onward, wrapping by roster size: with 12
                // cards, quarter 3 uses 10, 11, 0, 1 and 2.
                var lineup = Enumerable.Range((quarter - 1) * FACEOFFS, FACEOFFS).Select(x => roster[x % roster.Count]).ToList();
                // All of this player's slots are removed and rebuilt below, so slot i always holds
                // lineup[i].
                var leaving = _state.Court.Slots.Where(x => x.Card.Player.Id == player.Id).ToList();
                foreach (var slot in leaving)
                {
                    _state.Court.Slots.Remove(slot);
                    // A card that stays on court gets no benched event; its location event below
                    // reports Court to Court.
                    if (!lineup.Contains(slot.Card))
                        Emit(new PlayerAboutToBeBenched { RPlayerCardInstanceId = slot.Card.Id });
                }
                for (int i = 0; i < FACEOFFS; i++)
                {
                    _state.Court.Slots.Add(new CourtSlot { Index = i, Card = lineup[i] });
                    Emit(new PlayerCardLocationChanged
                    {
                        RCardInstanceId = lineup[i].Id,
                        PreviousLocation = leaving.Any(x => x.Card == lineup[i]) ? CardLocation.Court : CardLocation.Bench,
                        NewLocation = CardLocation.Court,
                        NewSlotIndex = i
                    });
                }
            }

            // Pairings are rebuilt so the defender at slot i meets the shooter at slot i, and each
            // assignment is announced.
            _state.MatchupPairings = Enumerable.Repeat(-1, FACEOFFS).ToArray();
            for (int i = 0; i < FACEOFFS; i++)
            {
                _state.MatchupPairings[i] = i;
                Emit(new AssignMatchup { FaceoffIndex = i });
            }
            SetPhase(GamePhase.PrepMatchup);
        }

        /// <summary>
        /// After the quarter's last faceoff the game goes on while quarters remain, or to overtime
        /// on a tie when allowed; otherwise the higher score wins, and a tie goes to the jump
        /// ball's winner (the offense of odd quarters).
        /// </summary>
        void EndFaceoff()
        {
            var scores = _state.Players.Select(x => x.Score).ToArray();
            // Faceoffs run 0 to 4; before the last one, the next faceoff opens at AdvanceFaceoff.
            if (_state.FaceoffIndex < FACEOFFS - 1)
            {
                _state.FaceoffIndex++;
                SetPhase(GamePhase.AdvanceFaceoff);
            }
            else if (_state.Quarter < _directives.Quarters || (_directives.AllowOvertime && scores[0] == scores[1]))
                StartQuarter(_state.Quarter + 1);
            else
                EndGame(scores[0] != scores[1] ? _state.Players.OrderByDescending(x => x.Score).First() : _state.Quarter % 2 == 1 ? _state.OffensePlayer : _state.DefensePlayer, false);
        }

        string EndGame(RGamePlayer winner, bool loserConceded)
        {
            // On a concession the winner passed in is the conceder's opponent.
            _state.WinnerRGamePlayerId = winner == null ? null : winner.Id;
            _state.LoserConceded = loserConceded;
            SetPhase(GamePhase.GameEnd);
            return null;
        }

        string ChooseStrategy(RGamePlayer player, string strategyId)
        {
            // The offense's strategy view replays the defense's choice through the same call.
            if (_state.Phase != GamePhase.PrepMatchup || player != _state.DefensePlayer || _state.FinalizedPlayerIds.Contains(player.Id))
                return null;
            // Only ZONE and MAN_TO_MAN are accepted, and only until the defense finalizes the
            // matchup phase.
            if (strategyId != DefenseChoseStrategy.ZONE && strategyId != DefenseChoseStrategy.MAN_TO_MAN)
                return "unknown strategy";
            _state.StrategyId = strategyId;
            Emit(new StrategyChosen { StrategyId = strategyId });
            return null;
        }

        string PlayCard(RGamePlayer player, string cardId)
        {
            var card = player.ActionCards.FirstOrDefault(x => x.Id == cardId);
            // Checks run in this order: card phase and not yet finalized, card in hand, card's
            // side matching the player's side, no earlier card this faceoff.
            if (_state.Phase != GamePhase.Faceoff || _state.FinalizedPlayerIds.Contains(player.Id))
                return "action cards are played in the card phase, before the player is ready";
            if (card == null || card.Location != CardLocation.RHand)
                return "the card is not in the player's hand";
            if (card.PlayType != SideOf(player))
                return "the card is for the other side";
            if (_state.CardPlayedPlayerIds.Contains(player.Id))
                return "one action card per side and faceoff";

            _state.CardPlayedPlayerIds.Add(player.Id);
            // The card is discarded before its abilities run, and the hand is refilled from the
            // same side only after all events are sent.
            Move(card, CardLocation.Discard);
            var effects = new List<AbilityEffect>();
            // Null ability ids count as none.
            foreach (var abilityId in card.Card.AbilityIds ?? new string[0])
                Activate(player, Services.Services.CardService.GetAbility(abilityId), effects);
            // A card with no effects still reports one NoEffect, so the activation event never
            // carries an empty list.
            if (effects.Count == 0)
                effects.Add(new NoEffect());
            Emit(new ActionCardActivated { RCardInstanceId = card.Id, AbilityEffects = effects });
            // One stats update per buffed card, even when several buffs hit it.
            foreach (var id in effects.OfType<BuffEffect>().Select(x => x.TargetRPlayerCardInstanceId).Distinct())
                Emit(new PlayerStatsUpdated { RPlayerCardInstanceId = id });
            Draw(player, card.PlayType);
            return null;
        }

        void Activate(RGamePlayer player, Ability ability, List<AbilityEffect> effects)
        {
            // SHOTCLOCK only reports its delta here; SCORE adds straight to the player's score.
            switch (ability.Type)
            {
                case AbilityType.SHOTCLOCK:
                    effects.Add(new ShotclockAdjusted { SecondsDelta = ability.Amount });
                    break;
                case AbilityType.SCORE:
                    player.Score += ability.Amount;
                    effects.Add(new ScoreEffect { RGamePlayerId = player.Id, Points = ability.Amount });
                    break;
                case AbilityType.BUFF:
                    // OPPONENT buffs the other side, SELF and TEAM the player's own. TEAM covers
                    // every court card of that side; otherwise only that side's shooter or
                    // defender of the current faceoff is buffed.
                    var side = ability.Target == AbilityTarget.OPPONENT ? Opponent(player) : player;
                    var targets = ability.Target == AbilityTarget.TEAM ? _state.Court.Slots.Select(x => x.Card) : _state.GetPlayersForCurrentFaceoff();
                    foreach (var target in targets.Where(x => x.Player.Id == side.Id))
                    {
                        target.Buffs.Add(new Buff { Type = ability.Stat, Amount = ability.Amount });
                        effects.Add(new BuffAdded { TargetRPlayerCardInstanceId = target.Id, Type = ability.Stat, Amount = ability.Amount });
                    }
                    break;
            }
        }

        string Block(RGamePlayer player, MeterHit hit)
        {
            if (_state.Phase != GamePhase.Defense || player != _state.DefensePlayer)
                return "only the defense blocks, in its phase";
            if (_state.BlocksTaken >= _state.BlockCount)
                return "no block attempts left";
            _state.BlocksTaken++;
            // Normal, Bonus and Hit count as a block; any other value misses but still uses an
            // attempt.
            var blocked = hit == MeterHit.Normal || hit == MeterHit.Bonus || hit == MeterHit.Hit;
            if (blocked)
                _state.BlocksMade++;
            // A successful block is reported as Shoot, a failed one as Miss.
            Emit(new DefenseMeterHit { Meter = blocked ? MeterHit.Shoot : MeterHit.Miss });
            TryAdvance();
            return null;
        }

        /// <summary>
        /// The normal zone scores 2 and the bonus zone 3; a made shot is stopped while the defense
        /// has unused blocks.
        /// </summary>
        string Shoot(RGamePlayer player, MeterHit hit)
        {
            if (_state.Phase != GamePhase.Offense || player != _state.OffensePlayer)
                return "only the offense shoots, in its phase";
            if (_state.ShotsTaken >= _state.ShotCount)
                return "no shot attempts left";
            _state.ShotsTaken++;
            // Bonus scores 3, Normal and Hit 2, anything else 0.
            var points = hit == MeterHit.Bonus ? 3 : hit == MeterHit.Normal || hit == MeterHit.Hit ? 2 : 0;
            // Misses use no blocks. With BlocksMade 2 and three made shots, the first two are
            // stopped and the third scores.
            var blocked = points > 0 && _state.BlocksUsed < _state.BlocksMade;
            if (blocked)
                _state.BlocksUsed++;
            else
                player.Score += points;
            Emit(new ShotResolved { PlayBlocked = blocked, Score = blocked ? 0 : points });
            TryAdvance();
            return null;
        }

        void Draw(RGamePlayer player, PlayType side)
        {
            // Draws the first card in deck order of the given side; if none is left, the hand is
            // not refilled.
            var card = player.ActionCards.FirstOrDefault(x => x.Location == CardLocation.Deck && x.PlayType == side);
            if (card != null)
                Move(card, CardLocation.RHand);
        }

        void Move(RActionCardInstance card, CardLocation location)
        {
            var previous = card.Location;
            card.Location = location;
            Emit(new ActionCardLocationChanged { RCardInstanceId = card.Id, PreviousLocation = previous, NewLocation = location });
        }

        PlayType SideOf(RGamePlayer player)
        {
            // The side is fixed for the whole quarter by the assigner id.
            return player.Id == _state.MatchupAssignerRGamePlayerId ? PlayType.Offense : PlayType.Defense;
        }

        RGamePlayer Opponent(RGamePlayer player)
        {
            return _state.Players.First(x => x.Id != player.Id);
        }

        void SetPhase(GamePhase phase)
        {
            _state.Phase = phase;
            Emit(new PhaseAdvanced { Phase = phase });
        }

        void Emit(EventData data)
        {
            if (_receiver != null)
                _receiver.OnEngineEvent(data);
        }

        int Random(int count)
        {
            // A linear congruential step on a uint, wrapping modulo 2^32; the low 8 bits are
            // dropped and the rest is reduced modulo count, giving 0 to count − 1.
            _state.Seed = _state.Seed * 1664525 + 1013904223;
            return (int)((_state.Seed >> 8) % (uint)count);
        }
    }
}
