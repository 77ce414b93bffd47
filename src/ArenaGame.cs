/*
 * Runs a server-backed Arena match. Launch instantiates the wrapper, stores the active arena
 * session and hands off to the base network initialization before loading the scene. The results
 * dialog, win/loss progress report and return to the Arena scene match the AI fallback game; only
 * the game type string differs.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using TC.CCGEngine.Models;
using TC.CCGEngine.Runtime;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using UnityEngine;

public class ArenaGame : BaseNetworkGame {
    protected ArenaSession _arenaSession;

    public ArenaGame ()
    { }

    public static void Launch (Match match, GameState initialState, GameEngineDirectives engineDirectives = null) {
        ArenaGame game = BaseGameWrapper.InstantiateWrapperObject<ArenaGame>();
        game.Initialize (match, initialState, engineDirectives);
        BaseGameWrapper.LaunchGameScene();
    }

    /// <summary>
    /// The session is captured before base initialization runs, so it is already set for anything
    /// that follows; subclasses may extend this.
    /// </summary>
    protected virtual void Initialize (Match match, GameState initialState, GameEngineDirectives engineDirectives) {
        _arenaSession = Registry.Find<IArenaService>().ActiveArenaSession;
        base.Initialize (match, initialState, engineDirectives);
    }

    protected override ViewTracker<GameResultsPopupData, bool> ShowGameResultsDialog () {
        GameResultsPopupData data = new GameResultsPopupData {
            ClientWon = _clientWon,
            LoserConceded = _loserConceded,
            StarCount = 0,
            Rank = 0,
            RewardAmount = 0,
            IsCasualGame = true,
            User1Summary = new GameResultsPopupData.UserSummaryData {
                Username = LocalPlayer.Name,
                TeamId = LocalPlayer.PlayerDeck.Deck.TeamId,
                TeamScore = LocalPlayer.Score
            },
            User2Summary = new GameResultsPopupData.UserSummaryData {
                Username = RemotePlayer.Name,
                TeamId = RemotePlayer.PlayerDeck.Deck.TeamId,
                TeamScore = RemotePlayer.Score
            },
        };

        return DialogManager.Instance.Display<GameResultsPopupData, bool> (DialogManagerViews.AI_GAME_RESULTS_VIEW, data);
    }

    protected override IEnumerator InternalOnPhaseEnd () {
        // A loss is recorded for every outcome that is not a client win.
        string statToUpdate = (_clientWon == false) ? "match:arena:loss" : "match:arena:win";
        IArenaService service = Registry.Find<IArenaService>();

        Dictionary<string, int> ipdate = new Dictionary<string, int> { { statToUpdate, 1 } };
        IAsyncOp<bool> updateOp = service.UpdateProgress (ipdate);
        // Phase end stays suspended until the arena service confirms the progress update.
        yield return CoreExtensions.MonoBehaviourExtensions.WaitFor (this, updateOp);
    }

    protected override void ExitGame () {
        SceneTransition.LoadScene ("Arena", string.Empty, true, true);
    }

    /// <summary>
    /// The lower-cased enum name with no suffix, for example "arena", which sets networked games
    /// apart from "arena_ai".
    /// </summary>
    protected override string GameTypeString { get { return (GameType.ARENA).ToString().ToLower(); } }
}
