/*
 * Runs a ranked game against a computer opponent. Initialize records the account's rank and star
 * count and picks a random team for the AI player, and Launch then loads the scene. At phase end
 * it claims ranked-match reward messages from the server inbox, sums their common currency and
 * refreshes the account. The results dialog then compares the refreshed ranking with the values
 * recorded at the start, and the reward total is also added to the completion tracking properties.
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

public class RankedAIFallbackGame : BaseAIFallbackGame
{
	/// <summary>
	/// Common currency summed from accepted ranked reward messages; it starts at zero for each game
	/// instance.
	/// </summary>
	private int _reward;
	protected int _startingStarCount;
	protected int _startingRank;

    public RankedAIFallbackGame() { }

    public static void Launch(Match match, GameState initialState, GameEngineDirectives engineDirectives = null)
    {
        if (engineDirectives == null)
            engineDirectives = new GameEngineDirectives();
        var game = InstantiateWrapperObject<RankedAIFallbackGame>();
        game.Initialize(match, initialState, engineDirectives);
        LaunchGameScene();
    }

    protected void Initialize(Match match, GameState initialState, GameEngineDirectives engineDirectives)
    {
        _startingRank = Account.Instance.Ranking.Rank;//persist starting star/rank (handles updates to occur between start rank and end rank show)
        _startingStarCount = Account.Instance.Ranking.Stars;
        var teamsRaw = DataCache.Find<Team>().ToArray();
        // Picks a random team as the casual fallback does: the index runs from 0 to n-1, and an
        // empty team cache makes the lookup throw.
        var team = teamsRaw[new System.Random().Next(teamsRaw.Length)];
        var player2 = CreateRandomDeckAI(team.Abbreviation, engineDirectives.AiDifficulty, "NBA Fan");
        Initialize(match, player2, engineDirectives);
    }

    protected override ViewTracker<GameResultsPopupData, bool> ShowGameResultsDialog()
    {
		var starCount = Account.Instance.Ranking.Stars; //update play star
		var rank = Account.Instance.Ranking.Rank; //update play rank
        var resultsData = new GameResultsPopupData
        {
            ClientWon = this._clientWon,
            LoserConceded = this._loserConceded,
            StarCount = starCount,
            Rank = rank,
            PreviousRank = _startingRank,
            PreviousStarCount = _startingStarCount,
            RewardAmount = _reward,
            IsCasualGame = false,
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

        var tracker = DialogManager.Instance.Display<GameResultsPopupData, bool>(DialogManagerViews.GAME_RESULTS_VIEW, resultsData);
        return tracker;
    }

	protected override IEnumerator InternalOnPhaseEnd()
	{
		// Each matching message adds its common currency before it is accepted, and acceptances
		// are awaited one at a time. For example, messages worth 50 and 25 leave _reward at 75.
		var messages = _serverMessageInbox.FindActiveMessages(x => x.Type == "reward:ranked_match");
		
		foreach(var message in messages) {
			_reward += message.Data.GoalReward.Awards.Currencies.Common;
			yield return this.WaitFor(_serverMessageInbox.AcceptMessage(message));
		}
		
		// Refreshing after the rewards are claimed lets Account.Instance.Ranking hold the rank and
		// stars that ShowGameResultsDialog reads and compares with the starting values.
		yield return this.WaitFor(_accountService.RefreshAccount());
	}

	protected override void UpdateTrackGameCompletedProperties(Dictionary<string, object> props)
	{
		base.UpdateTrackGameCompletedProperties(props);
		
		//ranked stuff
		props["reward"] = _reward;
	}

	protected override string GameTypeString
	{
		get
		{
			return GameType.RANKED.ToString().ToLower() + "_ai";
		}
	}
}
