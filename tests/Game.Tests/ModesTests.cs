/*
 * Plays the arena, season and league challenge loops from the main menu, and checks each outcome
 * both on screen and on the server. Each test conceding a game through Concede and reads the
 * server's goal stats through Stats, or reads the account through Coins. Setup that the flows need
 * is done before start through StartPastTheTutorial's argument: ranked wins for unlocks and coins,
 * starter decks, and a tutorial step. The season test also reports results directly to the seasons
 * service to reach the playoffs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OBDALIA.ObjectRegistry;
using OBDALIA.Renrevel.Account;
using OBDALIA.Renrevel.Goals;
using OBDALIA.Renrevel.Purchase;
using OBDALIA.Renrevel.ScheduledPVE;
using OBDALIA.Utils;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

/// <summary>The arena, season and league challenge play loops, from the game's start by a guest past the tutorial.</summary>
public class ModesTests : BackendTest
{

    /// <summary>
    /// Goal whose server stats hold the arena loss count.
    /// </summary>
    const string ArenaGoal = "87530f97-161c-4eed-a061-94bf681038b5";
    /// <summary>
    /// Goal whose server stats hold the league challenge loss count.
    /// </summary>
    const string LeagueGoal = "2b8f5c1e-7d4a-4e39-9c6b-0a1d3e5f7b92";

    /// <summary>Runs frames of a tenth of a second (a millisecond of real time each, for network replies) until the condition holds.</summary>
    static void Until(Func<bool> done)
    {
        // Unlike RunUntil, each frame is a tenth of a second of game time and sleeps one
        // millisecond; it still fails after 30 real seconds.
        for (var clock = System.Diagnostics.Stopwatch.StartNew(); !done(); System.Threading.Thread.Sleep(1))
        {
            Assert.True(clock.Elapsed.TotalSeconds < 30, "timed out");
            Engine.Tick(0.1f);
        }
    }

    /// <summary>
    /// The returned dictionary is indexed directly by the tests, so a stat the server never
    /// recorded fails with a missing-key exception.
    /// </summary>
    static Dictionary<string, int> Stats(string goal) =>
        Call<GoalResponse>((ok, fail) => Registry.Find<IGoalClient>().GetGoalProgress(goal, ok, fail)).Progress.StatValues;

    static int Coins() => Call<AccountResponse<Account>>((ok, fail) => Registry.Find<IAccountClient<Account, Peer>>().GetAccount(ok, fail)).Account.Currencies.Common;

    static void Buy(string product, object data = null) =>
        Call<PurchaseResponse<CardPack>>((ok, fail) => Registry.Find<IPurchaseClient<CardPack>>().PurchaseProduct(product, data, 1, ok, fail));

    /// <summary>Opens the game menu (Escape works while no dialog is up) and concedes; the game ends at its results view.</summary>
    static void Concede()
    {
        RunUntil(() => SceneManager.GetActiveScene().name == "Game" && !SceneTransition.InProgress);
        // Presses Escape at most 30 times, one run step each, stopping as soon as the concede
        // button is on screen.
        for (int i = 0; i < 30 && !Engine.Screen().Contains("ConcedeButton"); i++)
        {
            Engine.Key("escape");
            Engine.Run(1);
        }
        Click("ConcedeButton");
        RunUntil(() => UnityEngine.Object.FindObjectOfType<GameResultsView>() != null);
        Engine.Run(2);
    }

    [Fact]
    public void TheFreeArenaRunDraftsBothDecksPlaysTheAIAndEndsInARewardWhenRetiredThenAPaidEntryShowsTheBalanceLeft()
    {
        // With no match wait, the arena game falls to the AI at once; the test checks this later
        // with the ArenaAIFallbackGame check.
        Server.MatchWait = TimeSpan.Zero;
        StartPastTheTutorial(() => EarnRankedWins(3));
        Click("VersusButton");
        Shows("ArenaButton [button]");
        Click("ArenaButton");
        Shows("FirstTimeButton [button]");
        Assert.DoesNotContain("CurrencyPurchaseButton", Engine.Screen());
        Click("FirstTimeButton");
        Shows("Free Pass");
        Click("OKButton");
        var draft = UnityEngine.Object.FindObjectOfType<ArenaDraftView>();
        // Twenty-two picks: 1 to 10 take player cards and 11 to 22 take action cards, matching the
        // 10 and 12 card decks checked afterwards.
        for (int pick = 1; pick <= 22; pick++)
        {
            // The drag sits inside the condition, so it is retried each frame until the counter
            // shows this pick and the drop succeeds.
            Until(() => draft.DraftIndex.text == pick.ToString() && Engine.Drag("Slot0/" + (pick <= 10 ? "Player" : "Action") + "CardCondensedView(Clone)", "CardDropZone"));
            // After pick 22 there is no next number to wait for, so that pick does not wait for
            // the counter to move.
            Until(() => draft.DraftIndex.text != pick.ToString() || pick == 22);
        }
        Shows("PlayButton [button]");
        var arena = Registry.Find<IArenaService>().ActiveArenaSession;
        Assert.Equal((10, 12), (arena.PlayerDeck.Items.Count, arena.ActionDeck.Items.Count));
        Click("PlayButton");
        Concede();
        Assert.IsType<ArenaAIFallbackGame>(UnityEngine.Object.FindObjectOfType<BaseGameWrapper>());
        Click("ClickCatcher");
        RunUntil(() => SceneManager.GetActiveScene().name == "Arena");
        Shows("RetireButton [button]");
        // The concession reaches the server as one arena loss.
        Assert.Equal(1, Stats(ArenaGoal)["match:arena:loss"]);

        Click("RetireButton");
        Shows("YesButton [button]");
        Click("YesButton");
        Shows("RewardButton [button]");
        Assert.DoesNotContain("PlayButton", Engine.Screen());
        Click("RewardButton");
        RunUntil(() => UnityEngine.Object.FindObjectOfType<ArenaRewardsView>() != null);
        Engine.Run(3);
        Click("Events");
        Shows("Text \"+25\"");
        Click("DoneButton");
        RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu");
        // The retire reward adds 25, so 175 − 25 = 150 came from the ranked wins earned before
        // start.
        Shows("CurrencyCount \"175\"");
        // Collecting the reward removes the arena card collection from inventory.
        Assert.Null(Registry.Find<IInventoryService>().CardCollectionByName("arena"));

        Click("VersusButton");
        Shows("ArenaButton [button]");
        Click("ArenaButton");
        Shows("CurrencyPurchaseButton [button]");
        Click("CurrencyPurchaseButton");
        Shows("YesButton [button]");
        Click("YesButton");
        Shows("DraftIndex \"1\"");
        Click("BackButton");
        RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu");
        // Backing out of the draft still leaves 25 of the 175, so the paid entry took 150 and was
        // not returned.
        Shows("CurrencyCount \"25\"");
    }

    [Fact]
    public void ASeasonBoughtWithCoinsRecordsAConcededMatchAsALossOnTheServerAndMovesOnToPlayoffSeriesOfSeven()
    {
        // Before start: starter decks, ten ranked wins, and the season_intro tutorial step tracked
        // and waited for.
        StartPastTheTutorial(() =>
        {
            StarterDecks();
            EarnRankedWins(10);
            var step = Registry.Find<IAccountService>().TrackTutorialStep("season_intro");
            RunUntil(() => step.Done);
        });
        Click("SoloButton");
        Shows("SeasonButton [button]");
        Click("SeasonButton");
        Shows("CurrencyPurchaseButton [button]");
        Assert.DoesNotContain("FirstTimeButton", Engine.Screen());
        Click("CurrencyPurchaseButton");
        Shows("YesButton [button]");
        Click("YesButton");
        Shows("REGULAR SEASON");
        Shows("CurrencyCount \"200\"");
        var season = Registry.Find<ISeasonsService>().ActiveSeason;
        var first = season.CurrentMatch;
        Assert.Equal(1, first.ScheduleOrder);

        Click("PlayButton");
        Concede();
        Click("ClickCatcher");
        Shows($"OpponentAbbreviation \"{first.Opponent}\"");
        Assert.Contains("Title \"GAME 1\"", Engine.Screen());
        Click("ClickCatcher");
        RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu");
        Shows("WonLossLetter \"L\"");
        Assert.Contains("GameTitle \"GAME 2 - ", Engine.Screen());
        var played = Call<ScheduledPVEMatchResponse>((ok, fail) => Registry.Find<IScheduledPVEClient>().GetScheduledPVEMatch(season.Id, first.Id, ok, fail)).ScheduledPVEMatch;
        // On the server, the conceded match is COMPLETED, not won, with 1 under concession.
        Assert.Equal((ScheduledPVEMatch.StatusType.COMPLETED, false, 1), (played.Status, played.Win, played.Score["concession"]));
        Assert.Equal(1, Stats(Season.GOAL_ID)[Season.REGULAR_LOSSID]);

        // The other nine regular games won, as the game reports them: the playoffs' season view shows the first series' seven games.
        var seasons = Registry.Find<ISeasonsService>();
        // Starts at 1 because game 1 was lost. Each update is awaited before the next, so
        // CurrentMatch has advanced to the next game when the loop reads it.
        for (int i = 1; i < season.RegularMatchCount; i++)
        {
            var match = seasons.ActiveSeason.CurrentMatch;
            match.SetScore(100, 90);
            Wait(seasons.UpdateMatch(match));
        }
        Click("BackButton");
        Shows("SoloButton [button]");
        Click("SoloButton");
        Shows("SeasonButton [button]");
        Click("SeasonButton");
        Shows("CONFERENCE QUARTERFINALS");
        Shows("Title \"GAME 7\"");
    }

    [Fact]
    public void ALeagueChallengeGameCountsOnTheServerAndTheViewComesBackAfterIt()
    {
        StartPastTheTutorial(StarterDecks);
        Click("SoloButton");
        Shows("LeagueButton [button]");
        Click("LeagueButton");
        Shows("AcceptButton [button]");
        Click("AcceptButton");
        // The opponent's team is looked up by its abbreviation, and its name is shown upper-cased
        // on the screen.
        var opponent = Registry.Find<IStaticDataService>().FindTeam(Registry.Find<ILeagueChallengeService>().ActiveChallenge.NextOpponent.Abbreviation);
        Shows("PlayButton [button]");
        Assert.Contains($"TeamNameText \"{opponent.Name.ToUpper()}\"", Engine.Screen());

        Click("PlayButton");
        Concede();
        Click("ClickCatcher");
        RunUntil(() => SceneManager.GetActiveScene().name == "MainMenu");
        Shows("PlayButton [button]");
        // The accepted challenge stays active, so no Accept button comes back; its loss is counted
        // both in the server's stats and in the local challenge.
        Assert.DoesNotContain("AcceptButton", Engine.Screen());
        Assert.Equal(1, Stats(LeagueGoal)[LeagueChallenge.LOSSID]);
        Assert.Equal(1, Registry.Find<ILeagueChallengeService>().ActiveChallenge.LossCount);
    }
}
