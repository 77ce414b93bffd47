/*
 * Base Unity component that carries one match from launch to exit: it holds the initial game state
 * and engine settings, survives the load of the "Game" scene, builds controllers there through
 * subclass overrides, and destroys itself when that scene unloads. Dependencies come from the
 * object registry in Awake, so they are usable only after it runs. When the shared state reaches
 * GAME_COMPLETE it records stats, runs the end-of-game dialogs and reward checks, sends analytics,
 * and returns to the main menu. Subclasses supply the mode, game id, type string and results
 * dialog, and must call an Initialize overload before the scene loads, because OnSceneLoad reads
 * _initialState.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CoreExtensions;
using TC;
using TC.CCGEngine.Client;
using OBDALIA.ObjectRegistry;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.Utils;
using OBDALIA.Social;
using OBDALIA.Renrevel.Multiplayer;
using Logger = OBDALIA.Utils.Logger;

public abstract class BaseGameWrapper : MonoBehaviour, IObjectRegistryClient, IStatSource
{
    [System.NonSerialized]
    protected GameEngineDirectives _engineDirectives;
    [System.NonSerialized]
    protected GameState _initialState;

    [ObjectRegistryDependency]
    protected IServerMessageInbox _serverMessageInbox;
    [ObjectRegistryDependency]
    protected IDailyChallengeService _dailyChallengeService;
    [ObjectRegistryDependency]
    protected IAchievementService _achievementService;
    [ObjectRegistryDependency]
    protected IAccountService _accountService;
    [ObjectRegistryDependency]
    protected TC.Analytics.IAnalyticsService _analyticsService;
    [ObjectRegistryDependency]
    protected IStaticDataService _staticData;

    protected enum GameMode
    {
        None,
        AI,
        Client,
        Server
    }
    protected abstract GameMode _mode { get; }
    protected abstract ViewTracker<GameResultsPopupData, bool> ShowGameResultsDialog();
    protected abstract string GameId { get; }
    protected abstract string GameTypeString { get; }

    protected BaseGameWrapper()
    {

    }

    protected bool _clientWon
    {
        // Compares the winner id with LocalPlayer.Id, not PlayerId, so a null LocalPlayer throws
        // here.
        get { return GameState.WinnerRGamePlayerId == LocalPlayer.Id; }
    }
    protected bool _loserConceded
    {
        get { return GameState.LoserConceded; }
    }

    protected static void LaunchGameScene()
    {
        SceneTransition.LoadScene("Game", string.Empty, true, false);
    }


    protected void Awake()
    {
        this.InjectObjectRegistryDependencies();
    }

    protected virtual void Start()
    {
        // Keeps the wrapper alive across the scene change into "Game"; OnSceneUnload is what
        // finally destroys it.
        DontDestroyOnLoad(this);
    }


    protected virtual void OnEnable()
    {
        // These subscriptions match the removals in OnDisable one for one; a listener added here
        // without a removal there would keep firing after the object is disabled.
        Messenger.AddListener(SceneTransition.BroadcastMessageKey("Game", true), OnSceneLoad);
        Messenger.AddListener(SceneTransition.BroadcastMessageKey("Game", false), OnSceneUnload);
        Messenger.AddListener<OBDALIA.NBAEngine.Models.GamePhase>("GamePhaseUpdated", OnGamePhaseUpdated);
    }

    protected virtual void OnDisable()
    {
        Messenger.RemoveListener(SceneTransition.BroadcastMessageKey("Game", true), OnSceneLoad);
        Messenger.RemoveListener(SceneTransition.BroadcastMessageKey("Game", false), OnSceneUnload);
        Messenger.RemoveListener<OBDALIA.NBAEngine.Models.GamePhase>("GamePhaseUpdated", OnGamePhaseUpdated);
    }

    protected virtual void OnSceneLoad()
    {
        // Indexes players 0 and 1, so the initial state must hold at least two players.
        UnityEngine.Debug.Log("STARTING " + _mode + " GAME with " + _initialState.Players.Count + " players");

        UnityEngine.Debug.Log("     Player1 " + _initialState.Players[0].Id + " " + _initialState.Players[0].Name);
        UnityEngine.Debug.Log("     Player2 " + _initialState.Players[1].Id + " " + _initialState.Players[1].Name);

        TrackGameStartedEvent();
    }

    protected virtual void OnSceneUnload()
    {
        Destroy(this.gameObject);
    }

    protected virtual IEnumerator ShowGameEndUI()
    {
        var tracker = ShowGameResultsDialog();

        yield return tracker.DialogCoroutine;
    }

    protected IEnumerator CheckDailyChallenge()
    {
        // Only the first current challenge is checked; an empty challenge list throws here.
        var todaysQuest = _dailyChallengeService.CurrentChallenges[0];
        var messages = _serverMessageInbox.FindActiveMessages(x => { return x.Type == "reward:daily_quest"; });
        foreach (var m in messages)
        {
            if (m.Data != null && m.Data.GoalId == todaysQuest.Id)
            {
                var accept = _serverMessageInbox.AcceptMessage(m);
                yield return this.WaitFor(accept);
                // On the first accepted message for today's goal, the challenge itself is yielded
                // and the coroutine stops; if none is accepted it ends without yielding a
                // challenge.
                if (accept.Value == true)
                {
                    yield return todaysQuest;
                    yield break;
                }
            }
        }
    }

    protected IEnumerator CheckAchievements()
    {
        var messages = _serverMessageInbox.FindActiveMessages(x => { return x.Type == "reward:achievement"; });
        var achievements = new List<Achievement>();
        foreach (var m in messages)
        {
            // Every achievement reward message is accepted, even one with no data; only accepted
            // messages with a non-empty goal id and a known achievement are collected.
            var accept = _serverMessageInbox.AcceptMessage(m);
            yield return this.WaitFor(accept);
            if (accept.Value == true && m.Data != null)
            {
                var goalId = m.Data.GoalId;
                if (!string.IsNullOrEmpty(goalId))
                {
                    var achievement = _achievementService.GetAchievementByGoalId(goalId);
                    if (achievement != null)
                    {
                        achievements.Add(achievement);
                    }
                }
            }
        }

        // The array is yielded last, and NormalGameOnPhaseEnd reads it through
        // AsyncOp<Achievement[]>; it is empty, not null, when nothing qualified.
        yield return achievements.ToArray();
    }

    protected IEnumerator CheckPendingDailyChallengeRewards()
    {
        // Maps each challenge to the completion messages still waiting for a matching reward, so
        // each challenge gets a single dialog.
        var pendingChallenges = new Dictionary<DailyChallenge, ServerMessage[]>();

        foreach (var c in _dailyChallengeService.CurrentChallenges)
        {
            if (c.Goal.Milestones != null)
            {
                for (int i = 0; i < c.Goal.Milestones.Length; ++i)
                {
                    var reward = c.Goal.Milestones[i];
                    // Message types use a 1-based index: milestone 0 becomes
                    // "daily_challenge:1:completed", paired with "reward:" plus that milestone's
                    // id.
                    var completeGoalMessageType = string.Format("daily_challenge:{0}:completed", i + 1);
                    var awardRewardMessageType = string.Format("reward:{0}", reward.Id);

                    var completeMessages = _serverMessageInbox.FindActiveMessages(x => 
                    { 
                        return x.Type == completeGoalMessageType || x.Type == awardRewardMessageType; 
                    });
                    
                    // A milestone is pending only when its completion message exists and its
                    // reward message does not. The stored array then holds only completion
                    // messages.
                    if (completeMessages.Any(x => x.Type == completeGoalMessageType) && !completeMessages.Any(x => x.Type == awardRewardMessageType))
                    {
                        // A challenge that qualifies for more than one reward index keeps the
                        // messages of every such index.
                        ServerMessage[] existing;
                        if (pendingChallenges.TryGetValue(c, out existing))
                        {
                            pendingChallenges[c] = existing.Concat(completeMessages).ToArray();
                        }
                        else
                        {
                            pendingChallenges.Add(c, completeMessages);
                        }
                    }
                }
            }
        }

        foreach (var c in pendingChallenges)
        {
            foreach (var m in c.Value)
            {
                // Each pending message is accepted before the challenge's dialog opens, and
                // challenges are handled one after another, each waiting for its dialog to close.
                var acceptOp = _serverMessageInbox.AcceptMessage(m);
                yield return acceptOp;
            }

            var dlg = DialogManager.Instance.Display<DailyChallengeGameEndView.Input, bool>(DialogManagerViews.DAILY_CHALLENGE_GAME_END_VIEW,
                    new DailyChallengeGameEndView.Input()
                    {                        
                        Challenge = c.Key
                    });

            yield return dlg.DialogCoroutine;
        }
    }

    protected IEnumerator NormalGameOnPhaseEnd()
    {
        // The achievement check and the results dialog start at once and run alongside the
        // daily-challenge flow, which runs to completion first.
        var achievementCheck = this.AsyncOp<Achievement[]>(CheckAchievements());
        var gameEndUI = this.AsyncOp(ShowGameEndUI());
        yield return this.StartAndWaitFor(CheckPendingDailyChallengeRewards());
        yield return this.WaitFor(achievementCheck);
        var dialogs = new List<IEnumerator>();


        if (achievementCheck.Value != null)
        {
            foreach (var a in achievementCheck.Value)
            {
                dialogs.Add(ShowAchievementDialog(a));
            }
        }

        // Achievement dialogs open together only after the achievement check has finished; the
        // method returns once both the results dialog and every achievement dialog are done.
        var dialogsOp = this.AsyncParallelMerge(dialogs);

        yield return this.WaitFor(gameEndUI);
        yield return this.WaitFor(dialogsOp);
    }

    protected IEnumerator ShowAchievementDialog(Achievement achievement)
    {
        var dialogTracker = DialogManager.Instance.Display<Achievement, bool>(DialogManagerViews.ACHIEVEMENT_REWARD_VIEW, achievement);

        yield return dialogTracker.DialogCoroutine;
    }

    protected virtual IEnumerator OnPhaseEnd()
    {
        // Stats are written before any end-of-game UI, so they use the final state even if the
        // dialogs take a long time.
        UpdateGameResultStat(GameTypeString, _clientWon);
        UpdateGameScoreStat(GameTypeString, LocalPlayer.Score);
        UpdateGameActionCardStat(GameTypeString, UserGameController.Local.GetActionCardCount());

        // Walks every value of the outcome enum, so a count is written for each one, including
        // those of zero.
        foreach (ShotCounterItem.Outcome outcome in System.Enum.GetValues(typeof(ShotCounterItem.Outcome)))
        {
            UpdateOffensiveOutcomeStat(GameTypeString, outcome.ToString(), UserGameController.Local.GetOffensiveOutcomeCount(outcome));
            UpdateDefensiveOutcomeStat(GameTypeString, outcome.ToString(), UserGameController.Local.GetDefensiveOutcomeCount(outcome));
        }

        yield return this.StartAndWaitFor(NormalGameOnPhaseEnd());

        TrackGameCompletedEvent();
        ExitGame();
    }

    /// <summary>
    /// The phase argument is ignored; the phase is read from StateHandler's current state, and only
    /// GAME_COMPLETE starts the end flow.
    /// </summary>
    private void OnGamePhaseUpdated(OBDALIA.NBAEngine.Models.GamePhase phase) 
    {
        var currentPhase = StateHandler.Instance.State.Phase;
        switch (currentPhase)
        {
            case GamePhase.GAME_COMPLETE:
                StartCoroutine(OnPhaseEnd());
                break;
        }
    }

    protected virtual void ExitGame()
    {
        SceneTransition.LoadScene("MainMenu", string.Empty, true, false);
    }

    protected void Initialize(string gameId, GamePlayer player1, GamePlayer player2, GameEngineDirectives engineDirectives)
    {
        // Wraps both model players as runtime players and starts the game in WAITING_FOR_START.
        var rPlayer1 = new RGamePlayer();
        rPlayer1.Load(player1);

        var rPlayer2 = new RGamePlayer();
        rPlayer2.Load(player2);

        var gameState = new GameState();
        gameState.Load(gameId, rPlayer1, rPlayer2);
        gameState.Phase = GamePhase.WAITING_FOR_START;

        Initialize(gameState, engineDirectives);
    }

    protected void Initialize(GameState initialGameState, GameEngineDirectives engineDirectives)
    {
        _initialState = initialGameState;
        _engineDirectives = engineDirectives;

        if (_engineDirectives == null)
        {
            // A null directive gets a default instance so the meter settings below always have an
            // object to write to.
            _engineDirectives = new GameEngineDirectives();
        }

        // The defense meter limits are overwritten on every call, including on directives passed
        // in by the caller.
        _engineDirectives.MeterDetails.MinDefense = 1;
        _engineDirectives.MeterDetails.MaxDefense = 10;
        _engineDirectives.MeterDetails.MinDefenseNormalRange = 0.05f;
        _engineDirectives.MeterDetails.MaxDefenseNormalRange = 0.08f;
    }


    protected TGameController CreateGameController<TGameProcessor, TGameController>(TGameProcessor processor, OBDALIA.NBAEngine.Runtime.RGamePlayer player, bool includeUserQueue = false)
        where TGameProcessor : GameProcessor
        where TGameController : GameController<TGameProcessor>
    {

        // Each controller lives on its own new GameObject, named for example "Player
        // [UserGameController]".
        var controllerObj = new GameObject(string.Format("Player [{0}]", typeof(TGameController).Name));
        var controller = controllerObj.AddComponent<TGameController>();
        
        if (includeUserQueue)
        {
            var queue = controller.gameObject.AddComponent<NetworkedUserActionQueue>();
            // The `as` cast gives the queue a null processor when the processor is not a
            // NetworkedGameProcessor.
            queue.Processor = processor as NetworkedGameProcessor;
			queue.Player = player;
		}

		// The queue is added before BeginGame, so it already exists on the controller when the
		// game starts.
		controller.BeginGame(processor, player);

        return controller;
    }

    protected static TWrapper InstantiateWrapperObject<TWrapper>() where TWrapper : BaseGameWrapper
    {
        var unloadableObj = new GameObject("GameWrapper");
        var wrapper = unloadableObj.AddComponent<TWrapper>();
        return wrapper;
    }

    protected OBDALIA.NBAEngine.Runtime.RGamePlayer LocalPlayer
    {
        get
        {
            if (_localPlayer == null)
            {
                // Cached after the first non-null lookup. It matches PlayerId against the
                // signed-in account; null if no player matches, and the lookup is retried on the
                // next access.
                _localPlayer = GameState.Players.FirstOrDefault(x => x.PlayerId == Account.Instance.Id);
            }

            return _localPlayer;
        }
    }
    protected OBDALIA.NBAEngine.Runtime.RGamePlayer RemotePlayer
    {
        get
        {
            if (_remotePlayer == null)
            {
                // Takes the first player whose PlayerId differs from the account's, so with two
                // players it is the opponent.
                _remotePlayer = GameState.Players.FirstOrDefault(x => x.PlayerId != Account.Instance.Id);
            }

            return _remotePlayer;
        }
    }

    protected OBDALIA.NBAEngine.Runtime.GameState GameState
    {
        get
        {
            // Reads the live state held by StateHandler, not _initialState, so it reflects moves
            // made during play.
            return StateHandler.Instance.State;
        }
    }

    private OBDALIA.NBAEngine.Runtime.RGamePlayer _localPlayer;
    private OBDALIA.NBAEngine.Runtime.RGamePlayer _remotePlayer;

    public void UpdateGameResultStat(string gameType, bool win)
    {
        // Builds stat ids step by step: a win with gameType "ai" increments "match", "match:ai"
        // and "match:ai:win" by 1 each.
        var statId = "match";

        this.IncrementStat(statId, 1);

        statId += ":" + gameType;
        this.IncrementStat(statId, 1);

        statId += ":" + (!win ? "loss" : "win");
        this.IncrementStat(statId, 1);
    }

    public void UpdateGameScoreStat(string gameType, int score)
    {
        var statId = "match";

        // Adds the score to the overall total and the per-type total, for example "match:points"
        // and "match:ai:points".
        this.IncrementStat(statId + ":points", score);

        statId += ":" + gameType;
        this.IncrementStat(statId + ":points", score);
    }

    public void UpdateGameActionCardStat(string gameType, int cardCount)
    {
        var statId = "match";

        this.IncrementStat(statId + ":action_cards", cardCount);

        statId += ":" + gameType;
        this.IncrementStat(statId + ":action_cards", cardCount);
    }

    public void UpdateOffensiveOutcomeStat(string gameType, string outcome, int count)
    {
        // With gameType "ai" and outcome "Made", count is added to "match:offense:Made" and
        // "match:ai:offense:Made".
        var statId = ":offense:" + outcome;

        var matchStatId = "match";
        this.IncrementStat(matchStatId + statId, count);

        matchStatId = matchStatId + ":" + gameType;
        this.IncrementStat(matchStatId + statId, count);
    }

    public void UpdateDefensiveOutcomeStat(string gameType, string outcome, int count)
    {
        var statId = ":defense:" + outcome;

        var matchStatId = "match";
        this.IncrementStat(matchStatId + statId, count);

        matchStatId = matchStatId + ":" + gameType;
        this.IncrementStat(matchStatId + statId, count);
    }


    protected virtual void UpdateTrackGameStartedProperties(Dictionary<string, object> props)
    {
        props["game_id"] = GameId;
        props["game_type"] = GameTypeString;
    }

    protected virtual void UpdateTrackGameCompletedProperties(Dictionary<string, object> props)
    {
        props["game_id"] = GameId;
        props["game_type"] = GameTypeString;
        props["win"] = _clientWon;
        props["player_score"] = LocalPlayer.Score;
        props["opponent_score"] = RemotePlayer.Score;
    }

    void TrackGameEvent(string eventName, Dictionary<string, object> props)
    {
        // The event name is prefixed with the game type, for example "ai_game_started" when
        // GameTypeString is "ai".
        _analyticsService.Track(string.Format("{0}_{1}", GameTypeString, eventName), props, true);
    }
    protected virtual void TrackGameStartedEvent()
    {
        // Any exception from building the properties or tracking is logged as a warning, so an
        // analytics failure never stops scene load or the exit to the menu.
        try
        {
            var props = new Dictionary<string, object>();
            UpdateTrackGameStartedProperties(props);
            TrackGameEvent("game_started", props);
        }
        catch (System.Exception e)
        {
            Logger.LogWarning("Unable to track game started event: " + e);
        }
    }
    protected virtual void TrackGameCompletedEvent()
    {
        try
        {
            var props = new Dictionary<string, object>();

            UpdateTrackGameCompletedProperties(props);

            TrackGameEvent("game_completed", props);
        }
        catch (System.Exception e)
        {
            Logger.LogWarning("Unable to track game completed event: " + e);
        }
    }
}
