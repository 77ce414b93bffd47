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
}
