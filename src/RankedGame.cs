/*
 * Runs a ranked game against a networked opponent. Initialize records the account's rank and star
 * count before handing off to the base setup, and Launch then loads the scene. At phase end,
 * messages of type "reward:ranked_match" are accepted and their common currency summed, and then
 * the account is refreshed. The results dialog pairs the refreshed ranking with the recorded
 * starting values and the summed reward, and tracking receives the reward too.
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
using OBDALIA.Utils;
using OBDALIA.Renrevel.Multiplayer;
using TC.Views.Containers;

public class RankedGame : BaseNetworkGame
{
	private int _reward;
    protected int _startingStarCount;
    protected int _startingRank;

    public RankedGame() { }

    public static void Launch(Match match, GameState initialState, GameEngineDirectives engineDirectives = null)
    {
        var game = InstantiateWrapperObject<RankedGame>();
        game.Initialize(match, initialState, engineDirectives);
        LaunchGameScene();
    }

    /// <summary>
    /// The snapshot is taken before base.Initialize runs, so it holds the values from before any
    /// setup work.
    /// </summary>
    protected override void Initialize(Match match, GameState initialState, GameEngineDirectives engineDirectives)
    {      
        _startingRank = Account.Instance.Ranking.Rank;//persist starting star/rank (handles updates to occur between start rank and end rank show)
        _startingStarCount = Account.Instance.Ranking.Stars;
        base.Initialize(match, initialState, engineDirectives);
    }

    protected override ViewTracker<GameResultsPopupData, bool> ShowGameResultsDialog()
    {
        var starCount = Account.Instance.Ranking.Stars; //update play star
        var rank = Account.Instance.Ranking.Rank; //update play rank
        // IsCasualGame follows whether the remote player is an AI, so a ranked match against an AI
        // opponent is flagged casual while still using the ranked results view.
        var resultsData = new GameResultsPopupData
        {
            ClientWon = this._clientWon,
            LoserConceded = this._loserConceded,
            StarCount = starCount,
            Rank = rank,
            PreviousRank = _startingRank,
            PreviousStarCount = _startingStarCount,
            RewardAmount = _reward,
            IsCasualGame = RemotePlayer.IsAI,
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
		var messages = _serverMessageInbox.FindActiveMessages(x => x.Type == "reward:ranked_match");
		
		foreach(var message in messages) {
			_reward += message.Data.GoalReward.Awards.Currencies.Common;
			yield return this.WaitFor(_serverMessageInbox.AcceptMessage(message));
		}
		
		yield return this.WaitFor(_accountService.RefreshAccount());
	}

	protected override void UpdateTrackGameCompletedProperties(Dictionary<string, object> props)
	{
		// Base properties are filled first, then "reward" is set, overwriting any existing entry
		// under that key.
		base.UpdateTrackGameCompletedProperties(props);
		
		//ranked stuff
		props["reward"] = _reward;
	}

	protected override string GameTypeString
	{
		get
		{
			// Yields the lowercased RANKED name, for example "ranked", without the AI fallback's
			// "_ai" suffix.
			return GameType.RANKED.ToString().ToLower();
		}
	}
}
