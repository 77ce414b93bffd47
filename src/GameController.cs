/*
 * Serves as the base for a controller taking a seat in a match. BeginGame stores the player and
 * processor and runs the Setup phase at once. After that, each "GamePhaseUpdated" message received
 * while the component is enabled goes to one virtual handler per phase. By default each handler
 * calls FinalizeTurn straight away, with two exceptions: the shoot and block phases finalize only
 * for the side not acting in them, and GameEnd does nothing. Subclasses override the phases they
 * act on.
 */
using System.Collections.Generic;
using System.Linq;
using TC;
using OBDALIA.NBAEngine;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using UnityEngine;
using TC.CCGEngine;
using TC.CCGEngine.Runtime;
using TC.CCGEngine.Messages.Events;
using TC.CCGEngine.Messages.Commands;
using TC.CCGEngine.Messages.Responses;
using OBDALIA.NBAEngine.Messages.Commands;
using OBDALIA.NBAEngine.Responses;

public abstract partial class GameController<TGameProcessor> : MonoBehaviour, IGameController<TGameProcessor> where TGameProcessor : GameProcessor
{
    protected const int MATCHUP_SELECTION_TIME = 45;
    protected const int MATCHUP_TIME = 10;

    protected TGameProcessor _processor;
    /// <summary>
    /// Phase ids checked by CurrentPhaseFinalized; created empty in Awake, so that property must
    /// not be read before Awake runs.
    /// </summary>
    List<string> _finalizedPhases;
    bool _isConceding;
    ViewTracker<PleaseWaitView.Input, bool> _concedingLoaderTracker;

    /// <summary>
    /// Dispatches Setup directly instead of waiting for a message, so HandleGameStart runs with
    /// Player and _processor already set.
    /// </summary>
    public void BeginGame(TGameProcessor processor, RGamePlayer player)
    {
        Player = player;
        _processor = processor;
        OnGamePhaseUpdated(GamePhase.Setup);
    }

    public bool IsConceding()
    {
        return _isConceding;
    }

    // :: MONOBEHAVIOUR METHODS
    protected virtual void Awake()
    {
        _finalizedPhases = new List<string>();
    }
    protected virtual void OnEnable()
    {
        // Listeners are added here and removed in OnDisable, so a disabled controller ignores
        // phase changes; the message names must match the senders' strings exactly.
        Messenger.AddListener<GamePhase>("GamePhaseUpdated", OnGamePhaseUpdated);
        Messenger.AddListener<RGamePlayer>("PlayerHandUpdated", OnPlayerHandUpdated);
    }
    protected virtual void OnDisable()
    {
        Messenger.RemoveListener<GamePhase>("GamePhaseUpdated", OnGamePhaseUpdated);
        Messenger.RemoveListener<RGamePlayer>("PlayerHandUpdated", OnPlayerHandUpdated);
    }
    void OnPlayerHandUpdated(RGamePlayer player)
    {
    }
    /// <summary>
    /// Phases without a case are ignored.
    /// </summary>
    void OnGamePhaseUpdated(GamePhase phase)
    {
        switch (phase)
        {
            case GamePhase.Setup:
                HandleGameStart();
                break;
            case GamePhase.JumpBall:
                HandleJumpBall();
                break;
            case GamePhase.PrepMatchup:
                HandlePrepMatchup();
                break;
            case GamePhase.FaceoffStagePre:
                HandlePreFaceoff();
                break;
            case GamePhase.FaceoffStageCards:
                HandleFaceoffCards();
                break;
            case GamePhase.FaceoffShootOffense:
                HandleFaceoffOffense();
                break;
            case GamePhase.FaceoffBlockDefense:
                HandleFaceoffDefense();
                break;
            case GamePhase.FaceoffStageEnd:
                HandleEndFaceoff();
                break;
            case GamePhase.GameEnd:
                HandleGameEnd();
                break;
            default:
                break;
        }
    }
    
#region PHASE EVENT HANDLERS
    protected virtual void HandleJumpBall()
    {
        FinalizeTurn();
    }
    protected virtual void HandleGameStart()
    {
        FinalizeTurn();
    }
    protected virtual void HandlePrepMatchup()
    {
        FinalizeTurn();
    }
    protected virtual void HandlePreFaceoff()
    {
        FinalizeTurn();
    }
    protected virtual void HandleFaceoffCards()
    {
        FinalizeTurn();
    }
    /// <summary>
    /// Only the defending side finalizes here; nothing in this handler finalizes the shooting side,
    /// so a subclass must do it.
    /// </summary>
    protected virtual void HandleFaceoffOffense()
    {
        if (StateHandler.Instance.GetPlayTypeForPlayer(Player) == PlayType.Defense)
        {
            FinalizeTurn();
        }
    }
    protected virtual void HandleFaceoffDefense()
    {
        if (StateHandler.Instance.GetPlayTypeForPlayer(Player) == PlayType.Offense)
        {
            FinalizeTurn();
        }
    }
    protected virtual void HandleEndFaceoff()
    {
        FinalizeTurn();
    }
    /// <summary>
    /// GameEnd does not finalize a turn.
    /// </summary>
    protected virtual void HandleGameEnd()
    {
    }
#endregion
    
    /// <summary>
    /// False unless a subclass overrides it.
    /// </summary>
    protected virtual bool AutoFinalizeIfNotActionable
    {
        get { return false; }
    }

    public bool CurrentPhaseFinalized
    {
        get
        {
            return _finalizedPhases.Contains(StateHandler.Instance.CurrentPhaseId);
        }
    }
    /// <summary>
    /// NonSerialized keeps the player reference out of serialization; BeginGame sets it.
    /// </summary>
    [System.NonSerialized]
    private RGamePlayer _player;
    public RGamePlayer Player
    {
        get
        {
            return _player;
        }
        private set
        {
            _player = value;
        }
    }
    /// <summary>
    /// Explicit interface member that exposes the MonoBehaviour's own gameObject to callers holding
    /// only the interface.
    /// </summary>
    GameObject IGameController<TGameProcessor>.gameObject
    {
        get
        {
            return gameObject;
        }
    }
}
