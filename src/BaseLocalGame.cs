/*
 * Base for matches played entirely on this device. On scene load it builds a plain game processor
 * and one controller per player, AI or user, then runs the shared start logic. It shows the
 * results dialog used for local play and adds the opponent's team to start and completion
 * analytics. The two helpers build AI players, either from a random deck or from listed player
 * ids, filled in from static data.
 */
using UnityEngine;
using System.Collections.Generic;
using TC.CCGEngine.Runtime;
using TC.CCGEngine.Client;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;

public abstract class BaseLocalGame : BaseGameWrapper
{
    protected string _opponentTeamId;

    protected BaseLocalGame()
    {

    }

    protected override void OnSceneLoad()
    {
        // The processor and controllers are created before base.OnSceneLoad, so they exist when
        // the start is logged and tracked.
        var processor = GameProcessor.Init<GameProcessor>(_initialState, _engineDirectives);
        CreateLocalControllers(processor, _initialState.Players);

        base.OnSceneLoad();
    }

    protected override ViewTracker<GameResultsPopupData, bool> ShowGameResultsDialog() {
        GameResultsPopupData data;

        // Stars, rank and reward are fixed at zero for local games; the game counts as casual when
        // the opponent is an AI.
        data = new GameResultsPopupData()
        {
            ClientWon = _clientWon,
            LoserConceded = _loserConceded,
            StarCount = 0,
            Rank = 0,
            RewardAmount = 0,
            IsCasualGame = RemotePlayer.IsAI,
            User1Summary = new GameResultsPopupData.UserSummaryData()
            {
                Username = LocalPlayer.Name,
                TeamId = LocalPlayer.PlayerDeck.Deck.TeamId,
                TeamScore = LocalPlayer.Score
            },
            User2Summary = new GameResultsPopupData.UserSummaryData()
            {
                Username = RemotePlayer.Name,
                TeamId = RemotePlayer.PlayerDeck.Deck.TeamId,
                TeamScore = RemotePlayer.Score
            }
        };

        return DialogManager.Instance.Display<GameResultsPopupData, bool>(DialogManagerViews.AI_GAME_RESULTS_VIEW, data);
    }

    protected GamePlayer CreateRandomDeckAI(string teamId, int difficulty, string name = "AI")
    {
        var player = OBDALIA.NBAEngine.Models.GamePlayer.New();
        player.Name = name;
        player.IsAI = true;
        // Static data fills in the AI's deck and settings from the difficulty and team id; the
        // given name and AI flag are set before that call.
        _staticData.PopulateAIPlayer(player, difficulty, teamId);
        return player;
    }

    protected GamePlayer CreateSetDeckAI(string teamId, int difficulty, string[] playerIds, string name = "AI")
    {
        var player = OBDALIA.NBAEngine.Models.GamePlayer.New();
        player.Name = name;
        player.IsAI = true;
        _staticData.PopulateAIPlayer(player, difficulty, playerIds, teamId);
        return player;
    }

    protected void CreateLocalControllers(GameProcessor processor, List<RGamePlayer> players)
    {
        foreach (var p in players)
        {
            // AI players get an AIGameController and all others a UserGameController; neither gets
            // a networked action queue.
            if (p.IsAI == true)
            {
                CreateGameController<GameProcessor, AIGameController>(processor, p);
            }
            else
            {
                CreateGameController<GameProcessor, UserGameController>(processor, p);
            }
        }
    }

    protected override GameMode _mode
    {
        get { return GameMode.AI; }
    }

    protected override string GameId
    {
        get { return GameState.Id; }
    }

    protected override void UpdateTrackGameStartedProperties(Dictionary<string, object> props)
    {
        base.UpdateTrackGameStartedProperties(props);
        // Adds the opponent's team id to the properties the base already filled in.
        props["opponent_team_id"] = RemotePlayer.PlayerDeck.Deck.TeamId;
    }
    protected override void UpdateTrackGameCompletedProperties(Dictionary<string, object> props)
    {
        base.UpdateTrackGameCompletedProperties(props);
        props["opponent_team_id"] = RemotePlayer.PlayerDeck.Deck.TeamId;
    }

}
