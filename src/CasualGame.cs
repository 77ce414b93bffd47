/*
 * Runs an unranked scrimmage over the network against another player, built on the shared network
 * game base. Launch creates the wrapper object, initializes it with the match and starting state,
 * then loads the scene. When the game ends it shows the results dialog with star, rank and reward
 * set to zero, and it does no extra end-of-phase work.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Services.Clientele;
using CoreExtensions;
using NBAEngine = OBDALIA.NBAEngine;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.Renrevel.Fingerprints;
using System;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.Utils;
using OBDALIA.Renrevel.Main;
using CCG.Models;
using Team = OBDALIA.NBAEngine.Models.Team;
using TC.Views.Containers;

public class CasualGame : BaseNetworkGame
{
    public CasualGame() { }

    public static void Launch(Match match, GameState initialState, GameEngineDirectives engineDirectives = null)
    {
        // Unlike the AI fallback launchers, this passes a null directives argument through to
        // Initialize unchanged.
        var game = InstantiateWrapperObject<CasualGame>();
        game.Initialize(match, initialState, engineDirectives);
        LaunchGameScene();
    }

    protected override ViewTracker<GameResultsPopupData, bool> ShowGameResultsDialog()
    {
        var resultsData = new GameResultsPopupData
        {
            ClientWon = this._clientWon,
            LoserConceded = this._loserConceded,
            StarCount = 0,
            Rank = 0,
            RewardAmount = 0,
            IsCasualGame = true,
            User1Summary = new GameResultsPopupData.UserSummaryData
            {
                Username = LocalPlayer.Name,
                TeamId = LocalPlayer.PlayerDeck.Deck.TeamId,
                TeamScore = LocalPlayer.Score
            },
            User2Summary = new GameResultsPopupData.UserSummaryData
            {
                Username = RemotePlayer.Name,
                TeamId = RemotePlayer.PlayerDeck.Deck.TeamId,
                TeamScore = RemotePlayer.Score
            }
        };

        var tracker = DialogManager.Instance.Display<GameResultsPopupData, bool>(DialogManagerViews.AI_GAME_RESULTS_VIEW, resultsData);
        return tracker;
    }

    protected override IEnumerator InternalOnPhaseEnd()
	{
        //do nothing -- nothing special happens at the end of casual games
		yield return null;
	}

	protected override string GameTypeString
	{
		get
		{
			// Yields the lowercased SCRIMMAGE name with no suffix, for example "scrimmage"; the AI
			// fallback variant adds "_ai" to the same name.
			return GameType.SCRIMMAGE.ToString().ToLower();
		}
	}
}
