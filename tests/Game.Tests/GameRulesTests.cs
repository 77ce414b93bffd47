/*
 * Plays the game's rules directly on GameEngine, without frames or scenes, over one shared
 * GameState loaded with two identical rosters and card decks read from the game's JSON data. Each
 * action goes through Do, which stamps it with the state's current phase, quarter and faceoff
 * index, records it, and runs it on a new GameEngine that writes into the same state and reports
 * events back to this class. PlayUntil advances the game by missing every remaining block and shot
 * and then ending both players' turns. The recorded actions and events let the last test replay
 * the whole game on a copy and compare the results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using TC.Data;
using Xunit;

/// <summary>
/// The game's rules, played on the engine with the game's cards: two rosters of the same ten players, offense cards
/// that give the shooter +2 Offense (act-05) and defense cards that give the defender +1 Defense (act-07).
/// </summary>
public class GameRulesTests : IEngineEventReceivable
{
    /// <summary>
    /// One quarter keeps every game short. The overtime test sets AllowOvertime before play starts,
    /// and each GameEngine reads this same object, so the change applies to every action.
    /// </summary>
    readonly GameEngineDirectives rules = new GameEngineDirectives { Quarters = 1 };
    readonly GameState game = new GameState();
    /// <summary>
    /// Every action sent through Do, in order and including refused ones, so the replay test
    /// repeats exactly what the first run did.
    /// </summary>
    readonly List<NBAPlayerAction> actions = new List<NBAPlayerAction>();
    /// <summary>
    /// Not readonly because the replay test swaps in a fresh list to collect the second run's
    /// events separately.
    /// </summary>
    List<EventData> events = new List<EventData>();

    public GameRulesTests()
    {
        Load<PlayerCard>("2016_players");
        Load<ActionCard>("action_cards");
        Load<Ability>("abilities");
        OBDALIA.NBAEngine.Services.Services.Initialize(new OBDALIA.MELTANIAEngine.Services.ClientCardService());
        var sides = new[] { "home", "away" }.Select(name =>
        {
            var player = new GamePlayer(name, name);
            // Ten player cards per side, bos-01 to bos-10, since the format pads i to two digits;
            // instance ids such as home-p1 keep the two sides apart.
            player.AddPlayerDeck(new PlayerCardDeck { Items = Enumerable.Range(1, 10).Select(i => new PlayerCardInstance { Id = $"{name}-p{i}", CardIds = new[] { $"bos-{i:00}" } }).ToList() });
            // Twelve action cards: indices 0 to 5 are act-05 and 6 to 11 are act-07, so each hand
            // can hold both offense and defense cards.
            player.AddActionDeck(new ActionCardDeck { Items = Enumerable.Range(0, 12).Select(i => new ActionCardInstance { Id = $"{name}-a{i}", CardIds = new[] { i < 6 ? "act-05" : "act-07" } }).ToList() });
            var r = new RGamePlayer();
            r.Load(player);
            return r;
        }).ToArray();
        game.Load("rules", sides[0], sides[1]);
    }

    static void Load<T>(string file)
    {
        // Clearing first leaves only this file's items in the cache, so another test's load cannot
        // leave extra cards behind.
        DataCache.Clear<T>();
        DataCache.Add(JsonFx.Json.JsonReader.Deserialize<T[]>(File.ReadAllText(Path.Combine(UnityEngine.Engine.ResourcesPath, "Data", file + ".json"))));
    }

    public void OnEngineEvent(EventData data) => events.Add(data);
    public int GetMillisecondsToSleep() => 0;

    RGamePlayer Offense => game.OffensePlayer;
    RGamePlayer Defense => game.DefensePlayer;

    bool Do<T>(RGamePlayer player, Action<T> set = null) where T : NBAPlayerAction, new()
    {
        // Stamping the action with the current phase, quarter and faceoff index makes it fit the
        // moment it is played. A stale stamp is what PlayUntil avoids sending.
        var action = new T { RGamePlayerId = player.Id, Phase = game.Phase, Quarter = game.Quarter, FaceoffIndex = game.FaceoffIndex };
        set?.Invoke(action);
        actions.Add(action);
        // A new engine for each action works on the shared state, so state carries over between
        // actions. HasError tells whether the engine refused the action.
        var engine = new GameEngine(game, rules);
        engine.ProcessAction(action, this);
        return !engine.HasError;
    }

    bool Shoot(MeterHit hit) => Do<AttemptShot>(Offense, a => a.Hit = hit);
    bool Block(MeterHit hit) => Do<AttemptBlock>(Defense, a => a.Hit = hit);
    bool Play(RGamePlayer player, RActionCardInstance card) => Do<PlayActionCard>(player, a => a.RActionCardInstanceId = card.Id);
    List<RActionCardInstance> Hand(RGamePlayer player, PlayType side) => player.ActionHand.Items.Where(x => x.PlayType == side).ToList();

    /// <summary>Both sides end their phases, missing with every block and shot left, until the condition holds.</summary>
    void PlayUntil(Func<bool> done)
    {
        while (!done())
        {
            // Snapshot of the current moment. After each EndTurn the snapshot is checked again, so
            // the second player is not sent an EndTurn stamped with a phase that the first
            // player's EndTurn already ended.
            var phase = (game.Quarter, game.FaceoffIndex, game.Phase);
            while (game.Phase == GamePhase.Defense && game.BlocksTaken < game.BlockCount) Block(MeterHit.Miss);
            while (game.Phase == GamePhase.Offense && game.ShotsTaken < game.ShotCount) Shoot(MeterHit.Miss);
            foreach (var player in game.Players)
                if ((game.Quarter, game.FaceoffIndex, game.Phase) == phase) Do<EndTurn>(player);
        }
    }

    [Fact]
    public void ABonusZoneShotScoresThreeANormalOneTwoAndAMadeBlockStopsAMadeShot()
    {
        PlayUntil(() => game.Phase == GamePhase.Defense);
        // A made block in the defense phase is spent on the next made shot. The first Bonus shot
        // is blocked and scores 0, the second scores 3 and the Normal scores 2, for 0 + 3 + 2 = 5.
        Block(MeterHit.Normal);
        PlayUntil(() => game.Phase == GamePhase.Offense);
        Shoot(MeterHit.Bonus);
        Shoot(MeterHit.Bonus);
        Shoot(MeterHit.Normal);

        Assert.Equal(new[] { (true, 0), (false, 3), (false, 2) }, events.OfType<ShotResolved>().Select(x => (x.PlayBlocked, x.Score)));
        Assert.Equal(5, Offense.Score);
    }

    [Fact]
    public void APlayedCardsBuffAddsToItsPlayersAttemptsAndASecondCardInTheSameFaceoffIsRefused()
    {
        PlayUntil(() => game.Phase == GamePhase.Faceoff);
        var shots = game.ShotCount;
        var hand = Hand(Offense, PlayType.Offense);

        // Playing act-05 in the faceoff adds two attempts: a ShotCount of 3 becomes 5. A second
        // offense card in the same faceoff is refused, stays in the hand and leaves the count
        // unchanged.
        Assert.True(Play(Offense, hand[0]));
        Assert.Equal(shots + 2, game.ShotCount);
        Assert.False(Play(Offense, hand[1]));
        Assert.Contains(hand[1], Offense.ActionHand.Items);
        Assert.Equal(shots + 2, game.ShotCount);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ATieAfterTheLastQuarterGoesToOvertimeOnlyWhenAllowed(bool allowed)
    {
        rules.AllowOvertime = allowed;
        // Every attempt misses, so the quarter ends 0 to 0. The loop stops at quarter 2 when
        // overtime is allowed, or at GameEnd when it is not, so it cannot run forever.
        PlayUntil(() => game.Quarter == 2 || game.Phase == GamePhase.GameEnd);

        Assert.Equal(0, game.Players.Sum(x => x.Score));
        Assert.Equal(allowed, game.Phase != GamePhase.GameEnd);
        // Without overtime the tied game ends with a winner id set; with overtime play goes on and
        // no winner has been chosen yet.
        Assert.Equal(allowed, game.WinnerRGamePlayerId == null);
    }

    [Fact]
    public void ConcedingEndsTheGameAndTheOtherSideWins()
    {
        PlayUntil(() => game.Phase == GamePhase.Faceoff);
        // Players[0] concedes in the faceoff, which ends the game with Players[1] as the winner
        // and LoserConceded set.
        Assert.True(Do<PlayerConceded>(game.Players[0]));

        Assert.Equal(GamePhase.GameEnd, game.Phase);
        Assert.Equal(game.Players[1].Id, game.WinnerRGamePlayerId);
        Assert.True(game.LoserConceded);
    }

    [Fact]
    public void TheSameActionsOnTheSameStateGiveTheSameEvents()
    {
        // Taken before any action, so replaying every recorded action on this copy starts from the
        // same state as the first run.
        var copy = JsonDotNetSerializer.Instance.Clone(game);
        PlayUntil(() => game.Phase == GamePhase.Faceoff);
        Play(Offense, Hand(Offense, PlayType.Offense)[0]);
        Play(Defense, Hand(Defense, PlayType.Defense)[0]);
        PlayUntil(() => game.FaceoffIndex == 2);
        var first = events;

        events = new List<EventData>();
        // The replay calls ProcessAction directly rather than through Do, so the actions list is
        // not extended while it is being read.
        foreach (var action in actions.ToList())
            new GameEngine(copy, rules).ProcessAction(action, this);

        // Type names are included in the JSON, so two events with the same fields but different
        // types do not compare as equal.
        var types = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects };
        Assert.Equal(JsonConvert.SerializeObject(first, types), JsonConvert.SerializeObject(events, types));
        // Checks that a card activation took place, so the comparison also covers card effects.
        Assert.Contains(first, x => x is ActionCardActivated);
    }
}
