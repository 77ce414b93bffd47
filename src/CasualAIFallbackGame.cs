/*
 * Runs an unranked scrimmage against a computer opponent. Launch creates the wrapper object and
 * initializes it with an AI player built on a randomly chosen team. It then loads the game scene,
 * so initialization finishes before the scene starts. When the game ends, the results dialog shows
 * zero stars, rank and reward, and no end-of-phase work is done.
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
using System.Linq;
using System;
using TC.Data;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.Utils;
using OBDALIA.Renrevel.Main;
using CCG.Models;
using Team = OBDALIA.NBAEngine.Models.Team;
using TC.Views.Containers;

public class CasualAIFallbackGame : BaseAIFallbackGame
{
    public CasualAIFallbackGame() { }

    public static void Launch(Match match, GameState initialState, GameEngineDirectives engineDirectives = null)
    {
        // A missing directives object is replaced by a default one, because Initialize reads
        // AiDifficulty from it and would otherwise dereference null.
        if (engineDirectives == null)
            engineDirectives = new GameEngineDirectives();
        var game = InstantiateWrapperObject<CasualAIFallbackGame>();
        game.Initialize(match, initialState, engineDirectives);
        LaunchGameScene();
    }

    protected void Initialize(Match match, GameState initialState, GameEngineDirectives engineDirectives)
    {
        // Picks the opponent's team uniformly from all cached teams. Next(n) returns 0 to n-1, so
        // with 30 teams any index from 0 through 29 can come up. An empty cache makes the index
        // lookup throw.
        var teamsRaw = DataCache.Find<Team>().ToArray();
        var team = teamsRaw[new System.Random().Next(teamsRaw.Length)];
        var player2 = CreateRandomDeckAI(team.Abbreviation, engineDirectives.AiDifficulty, "NBA Fan");
        Initialize(match, player2, engineDirectives);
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
        //do nothing -- nothing special happens at the end of casual ai fallback games
        yield return null;
    }
		

	protected override string GameTypeString
	{
		get
		{
			// Yields the lowercased SCRIMMAGE name with "_ai" appended, for example
			// "scrimmage_ai", which keeps these games apart from networked scrimmages.
			return GameType.SCRIMMAGE.ToString().ToLower() + "_ai";
		}
	}
}
