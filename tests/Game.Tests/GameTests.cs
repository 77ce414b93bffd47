using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Events.Abilities;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.ObjectRegistry;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>A game between two AI controllers through the game's processor, its engine thread and the controllers' moves.</summary>
public class GameTests : BackendTest
{
    /// <summary>The processor, keeping the engine's events and telling the controllers of each new phase as the game's event handlers do.</summary>
    class Processor : GameProcessor, IEngineEventReceivable
    {
        public readonly List<EventData> Events = new List<EventData>();
        int told;

        protected override IEnumerator ProcessAction(NBAPlayerAction action)
        {
            var proxy = new EngineProxy(State, EngineDirectives);
            proxy.ProcessAction(action, this);
            while (!proxy.Done) yield return null;
        }

        public void OnEngineEvent(EventData data) { lock (Events) Events.Add(data); }
        public int GetMillisecondsToSleep() => 0;

        void Update()
        {
            List<EventData> news;
            lock (Events) news = Events.Skip(told).ToList();
            told += news.Count;
            foreach (var phase in news.OfType<PhaseAdvanced>()) TC.Messenger.Broadcast("GamePhaseUpdated", phase.Phase);
        }
    }

    [Fact]
    public void TwoAIControllersPlayToAWinnerAndTheScoresAreTheResolvedShotsPlusTheScoreCards()
    {
        LogIn();
        var data = Registry.Find<IStaticDataService>();
        RunUntil(() => data.IsReady);
        var players = new[] { "BOS", "CHI" }.Select(team =>
        {
            var player = GamePlayer.New();
            player.IsAI = true;
            data.PopulateAIPlayer(player, DifficultySettings.Hard, team);
            var r = new RGamePlayer();
            r.Load(player);
            return r;
        }).ToArray();
        var state = new GameState();
        state.Load("ai-game", players[0], players[1]);
        var processor = GameProcessor.Init<Processor>(state, new GameEngineDirectives { Quarters = 1, AiDifficulty = DifficultySettings.Hard });
        foreach (var player in players) new GameObject().AddComponent<AIGameController>().BeginGame(processor, player);

        for (var clock = Stopwatch.StartNew(); state.Phase != GamePhase.GameEnd; Engine.Tick(0.1f))
            Assert.True(clock.Elapsed.TotalSeconds < 30, "timed out");

        var cards = processor.Events.OfType<ActionCardActivated>().SelectMany(x => x.AbilityEffects).OfType<ScoreEffect>().Sum(x => x.Points);
        Assert.Equal(processor.Events.OfType<ShotResolved>().Sum(x => x.Score) + cards, players.Sum(x => x.Score));
        Assert.Equal(players.OrderBy(x => x.Score).Last().Id, state.WinnerRGamePlayerId);
        Assert.NotEqual(players[0].Score, players[1].Score);
    }

    /// <summary>
    /// Presses the Game scene's local meter, as a player taps it, once its arrow is in the zone on offense; again while a made
    /// shot is blocked. Returns the points the local side scored.
    /// </summary>
    static int Shoot(Func<MultiHitMeter, Vector3, bool> inZone)
    {
        var meter = GameUI.Instance.LocalMeter;
        var state = StateHandler.Instance.State;
        var me = StateHandler.Instance.GetLocalPlayer();
        while (true)
        {
            // Tenths of a second until the meter runs, thirtieths while it does: the arrow moves 1.3 degrees a frame.
            for (var clock = Stopwatch.StartNew(); !(meter.IsRunning && meter.InputEnabled && meter.CanHit && meter.PlayType == PlayType.Offense && inZone(meter, meter.Selector.transform.localEulerAngles)); Engine.Tick(meter.IsRunning ? 1 / 30f : 0.1f))
                Assert.True(clock.Elapsed.TotalSeconds < 30, "timed out");
            Assert.Equal("SHOOT!", meter.Fanfare.Label.text);
            var (score, blocked) = (me.Score, state.BlocksUsed);
            Click("LocalMeter");
            RunUntil(() => me.Score != score || state.BlocksUsed != blocked);
            if (me.Score != score) return me.Score - score;
        }
    }

    [Fact]
    public void InAPracticeGameAShotInTheLocalMetersBonusZoneScoresThreeAndOneInItsNormalZoneTwo()
    {
        StartPastTheTutorial(StarterDecks);
        Click("SoloButton");
        Engine.Run(1);
        Click("PracticeButton");
        Shows("TAP AN OPPONENT");
        Click("Button");
        Click("YesButton");
        Shows("PlayButton");
        Click("PlayButton");
        RunUntil(() => SceneManager.GetActiveScene().name == "Game" && GameUI.Instance != null);

        Assert.Equal(3, Shoot((m, r) => m.BonusSection.IsHit(r, false) && !m.NormalSection.IsHit(r, false)));
        Assert.Equal(2, Shoot((m, r) => m.NormalSection.IsHit(r, false)));
        Shows("LocalScore \"5\"");
        var meter = GameUI.Instance.LocalMeter;
        RunUntil(() => meter.IsRunning && meter.PlayType == PlayType.Defense);
        Assert.Equal("DEFEND!", meter.Fanfare.Label.text);

        // A card that takes two seconds off a card phase's clock with less than that left ends the local turn.
        var clock = GameUI.Instance.ShotClock;
        RunUntil(() => clock.IsRunning && clock.TimeLeft < 2 && !UserGameController.Local.CurrentPhaseFinalized);
        clock.AddSeconds(-2);
        Assert.True(UserGameController.Local.CurrentPhaseFinalized);
    }
}
