/*
 * Plays a scheduled season match against an AI built from the match's set opponent, difficulty and
 * roster, using the season match id as the game id. At phase end it records both scores and
 * whether the client conceded, then waits for the season service to save the match before running
 * the base flow. The end-of-game UI adds a season result dialog to the base UI, and exiting
 * returns the menu to the season view.
 */
using System;
using System.Collections;
using TC.CoreExtensions;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.NBAEngine.Models;
using OBDALIA.ObjectRegistry;
using CoreExtensions;


using System.Collections.Generic;

public class SeasonGame : BaseLocalGame
{
    protected Season.Match _seasonMatch;

    public static void Launch(string playbookId, Season.Match seasonMatch, GameEngineDirectives engineDirectives = null)
    {
        var game = BaseGameWrapper.InstantiateWrapperObject<SeasonGame>();
        game.Initialize(playbookId, seasonMatch, engineDirectives);
        BaseGameWrapper.LaunchGameScene();
    }

    protected void Initialize(string playbookId, Season.Match seasonMatch, GameEngineDirectives engineDirectives = null)
    {
        _seasonMatch = seasonMatch;

        var playerOneGamePlayer = Match.CreateGamePlayer(playbookId);
        var playerTwoGamePlayer = CreateSetDeckAI(seasonMatch.Opponent, seasonMatch.Difficulty, seasonMatch.OpponentRoster, name: "AI");

        Initialize(seasonMatch.Id, playerOneGamePlayer, playerTwoGamePlayer, engineDirectives);
    }

    protected override IEnumerator OnPhaseEnd()
    {
        if (_seasonMatch != null)
        {
            // True only when the client lost and the loser conceded; a game the client won is
            // never a client concession, even if the opponent conceded.
            bool clientConceded = (!_clientWon && _loserConceded);
            _seasonMatch.SetScore(LocalPlayer.Score, RemotePlayer.Score, clientConceded);
            var seasonService = Registry.Find<ISeasonsService>();
            yield return this.WaitFor(seasonService.UpdateMatch(_seasonMatch));
        }
        else
        {
            throw new NullReferenceException("The match for this season game wasn't set. The incorrect Launch function was used.");
        }

        // The season update is awaited before the base end-of-phase flow starts.
        yield return this.StartAndWaitFor(base.OnPhaseEnd());
    }

    protected override IEnumerator ShowGameEndUI()
    {
        // The base end UI and the season dialog are returned as one merged coroutine, so the
        // caller waits on both together.
        return this.ParallelMerge(base.ShowGameEndUI(), ShowSeasonGameEndDialog());
    }

    protected IEnumerator ShowSeasonGameEndDialog()
    {
        // Start showing the game over panel.
        var viewTracker = DialogManager.Instance.Display<Season.Match, bool>(DialogManagerViews.SEASON_GAME_END_VIEW, _seasonMatch);
        yield return viewTracker.DialogCoroutine;
    }

    protected override void ExitGame()
    {
        MainMenu.StartingView = MainMenu.ViewType.SEASON;
        base.ExitGame();
    }

    protected override string GameTypeString
    {
        get { return "season"; }
    }

    protected override void UpdateTrackGameStartedProperties(Dictionary<string, object> props)
    {
        base.UpdateTrackGameStartedProperties(props);

        // The same two keys go into both the started and completed events, so both events can be
        // tied to one season game.
        props["season_id"] = _seasonMatch.ParentId;
        props["game_index"] = _seasonMatch.GameIndex;
    }

    protected override void UpdateTrackGameCompletedProperties(Dictionary<string, object> props)
    {
        base.UpdateTrackGameCompletedProperties(props);

        props["season_id"] = _seasonMatch.ParentId;
        props["game_index"] = _seasonMatch.GameIndex;
    }
}
