/*
 * Takes engine events, queues them in arrival order, and plays them back one at a time from a
 * coroutine. Each event goes to the single handler registered for its runtime type. Handlers are
 * found by reflection in Awake. The Dispatcher coroutine begins in Start and waits for each
 * handler's YieldInstruction before it takes the next event. Pausing holds events in the queue.
 * InitState builds the map from card id to UI controller, and PrepForEvents, the card lookups and
 * OnDestroy all rely on it. The player and phase queries read the engine's current GameState on
 * every call.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using GARRITIX;
using UnityEngine;
using TC.CCGEngine.Runtime;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Models;
using OBDALIA.NBAEngine.Runtime;
using System;

public class StateHandler : MonoBehaviour, IEngineEventReceivable
{
	/// <summary>
	/// These flags turn on Debug.Log output in Dispatch for each event received and for each event
	/// that has no handler.
	/// </summary>
	public bool LogReceived;
	public bool LogDropped;
	public bool LogDispatchFailures;

    public enum PlayerType
    {
        Local,
        Remote
    }

    [System.NonSerialized]
    private Dictionary<string, RPlayerCardInstanceUIController> _playerCardControllers;
    [System.NonSerialized]
    private Queue<EventData> _eventQueue;
    /// <summary>
    /// Holds one handler instance per event type. The key is the first generic argument of the
    /// handler class's base type.
    /// </summary>
    private Dictionary<System.Type, IEngineEventHandler> _handlers;
    /// <summary>
    /// The Dispatcher checks this flag. While it is true, events stay queued.
    /// </summary>
    private bool _paused;

    private static StateHandler _instance;
    
	#region Properties

    public GameState State
    {
        // Not cached; every call reads GameProcessor's current state.
        get { return GameProcessor.Instance.State; }
    }

    public string CurrentPhaseId
    {
        // For example, quarter 2, faceoff 1 and phase Offense give "2.1.Offense".
        get { return string.Format("{0}.{1}.{2}", State.Quarter, State.FaceoffIndex, State.Phase); }
    }

    public bool IsPaused
    {
        get { return _paused; }
        set
        {
            // A request to pause takes effect only when IsPausable allows it. Otherwise the flag
            // is set to false.
            if (IsPausable())
            {
                _paused = value;
            }
            else
            {
                _paused = false; // dont allow pause during ai artificial waits
            }
        }
    }

    public static StateHandler Instance
    {
        get
        {
            if (_instance == null)
			{
				// Resolved through ObjMgr on first access and reused after that.
				_instance = ObjMgr.GetOrCreateSingleton<StateHandler>();
			}
            return _instance;
        }
    }
	#endregion

    #region Matching

    private void LoadHandlers()
    {
        _handlers = new Dictionary<Type, IEngineEventHandler>();

        try
        {
            Assembly assembly = this.GetType().Assembly;

            foreach (Type type in assembly.GetTypes())
            {
                // Considers every concrete type in this assembly that implements
                // IEngineEventHandler.
                if (!type.IsInterface && !type.IsAbstract && typeof(IEngineEventHandler).IsAssignableFrom(type))
                {
                    // Reads the event type from the base class's first generic argument. A handler
                    // whose base type is not generic makes this line throw.
                    Type genericType = type.BaseType.GetGenericArguments()[0];

                    // Each handler needs a parameterless constructor. A second handler for the
                    // same event type makes Add throw.
                    _handlers.Add(genericType, (IEngineEventHandler)Activator.CreateInstance(type));
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception ends the scan. Handlers registered before it stay in the map, and
            // later ones are skipped.
            Debug.LogError(ex.ToString());
        }
    }

    public void InitState(GameState gameState)
    {
        // Keyed by card instance id. A duplicate id makes Add throw.
        _playerCardControllers = new Dictionary<string, RPlayerCardInstanceUIController>();

        foreach (var player in gameState.Players)
        {
            foreach (var card in player.PlayerDeck.Items)
            {
                //create ui card object
                var controller = CardFactory.Instance.CreatePlayerCard(card, CardViewType.Diamond, GameCourt.Instance.GetTransformForPlayerCard(card), Vector3.zero, ViewDynamics.CardFacing.Up);
                
                //add to player card controllers dictionary, where key is player card instance id (for getting locally)
                _playerCardControllers.Add(card.Id, controller);
            }
        }
    }

    public IEnumerator PrepForEvents()
    {
        //nothing happens until the court is in order
        //wait a little bit for the current rig to move into place
        yield return new WaitForSeconds(0.1f);

        // Atlasing is done per player, so each player's card images share one combined material.
        foreach (var player in State.Players)
        {
            List<Renderer> renederers = new List<Renderer>();

            //grab player cards that belong to current player
            foreach (var controller in _playerCardControllers.Values.Where(x => x.CardData.Player == player))
            {
                PlayerCardDiamondView view = controller.View as PlayerCardDiamondView;

                if (view != null)
                {
                    view.SetImageAtlased();
                    renederers.Add(view.CardImage);
                }                
            }

            AtlasRenderers(renederers);
        }

        // The per-card materials were destroyed and swapped out above, so unloading and collecting
        // here frees their textures.
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    private void AtlasRenderers(IEnumerable<Renderer> renderers)
    {
        // Only the "_MainTex" property is merged into the atlas.
        DrawCallMinimizerInfo inf = new DrawCallMinimizerInfo()
        {
            shaderPropertiesToLookFor = new List<ShaderProperties>()
            {
                new ShaderProperties(false, "_MainTex"),
            }
        };

        var combined = TextureCombineUtility.Combine(renderers.Select(x => x.material).ToList(), inf);

        foreach (var render in renderers)
        {
            // Finds where this renderer's texture landed in the atlas by texture name. This has to
            // happen before its material is destroyed below.
            TexturePosition texPosition = DrawCallMinimizer.GetReferenceTexturePosition(combined.texturePositions, render.material.mainTexture.name);
            var filter = render.GetComponent<MeshFilter>();

            // Moves the mesh UVs into that region, so the shared material still shows this card's
            // image.
            DrawCallMinimizer.OffsetUvs(filter.mesh, texPosition.position);

            UnityEngine.Object.Destroy(render.material);           
            render.material = combined.combinedMaterial;
        }
    }

    public bool IsInPhase(params GamePhase[] phases)
    {
        // True when the current phase is one of the arguments. With no arguments it is always
        // false.
        return Array.IndexOf(phases, State.Phase) >= 0;
    }

    public bool InTimedPhase()
    {
        return Instance.IsInPhase(GamePhase.Offense, GamePhase.Defense);
    }

    public bool CanPlayerTakeAction(RGamePlayer player)
    {
        // True when the hand holds at least one action card whose PlayType matches the player's
        // offense or defense role.
        return GetPlayableActionCards(player).Any();
    }

    public bool CanLocalPlayerTakeAction()
    {
        return CanPlayerTakeAction(GetLocalPlayer());
    }

    public bool CanPlayerUseMeter(RGamePlayer player)
    {
        var canUse = false;

        return canUse;
    }

    public bool CanLocalPlayerUseMeter()
    {
        return CanPlayerUseMeter(GetLocalPlayer());
    }

    public IEnumerable<RActionCardInstance> GetPlayableActionCards(RGamePlayer player)
    {
        var playType = GetPlayTypeForPlayer(player);

        return player.ActionHand.Items.Where(x => x.PlayType == playType);
    }

    public RPlayerCardInstanceUIController GetCurrentRemoteFaceoffPlayerCard()
    {
        var local = GetLocalPlayer();

        // Returns the faceoff card owned by the remote player; faceoff players with no controller
        // are skipped.
        return State.GetPlayersForCurrentFaceoff().Select(x => GetPlayerCardInstanceById(x.Id)).FirstOrDefault(x => x != null && x.CardData.Player != local);
    }

    public RPlayerCardInstanceUIController GetPlayerCardInstanceById(string id)
    {
        RPlayerCardInstanceUIController controller = null;
        // An unknown id leaves the result null.
        _playerCardControllers.TryGetValue(id, out controller);
        return controller;
    }

    public ICardView GetViewForCardInstance(string id)
    {
        ICardView view = null;

        var controller = GetPlayerCardInstanceById(id);
        if (controller != null)
        {
            view = controller.View;
        }

        return view;
    }

    public RGamePlayer GetOpponent(RGamePlayer ofPlayer)
    {
        // Returns the first player that is not ofPlayer, which is the other player in a two-player
        // state.
        return State.Players.FirstOrDefault(x => x != ofPlayer);
    }

    public bool IsPlayerLocal(RGamePlayer player)
    {
        // Compares the account-level PlayerId. The matchup checks below compare the game-player Id
        // instead.
        return player.PlayerId == Account.Instance.Id;
    }

    public bool IsPlayerLocal(string rGamePlayerId)
    {
        return IsPlayerLocal(State.GetGamePlayerById(rGamePlayerId));
    }

    public bool IsLocalPlayerActiveForMatching()
    {
        return State.MatchupAssignerRGamePlayerId == GetLocalPlayer().Id;
    }

    public bool IsPlayerMatchupSelector(RGamePlayer player)
    {
        return State.MatchupAssignerRGamePlayerId == player.Id;
    }

    public RGamePlayer GetLocalPlayer()
    {
        return Instance.State.Players.FirstOrDefault(x => x.PlayerId == Account.Instance.Id);
    }

    public RGamePlayer GetRemotePlayer()
    {
        return Instance.State.Players.FirstOrDefault(x => x.PlayerId != Account.Instance.Id);
    }

    public RGamePlayer GetOffensePlayer()
    {
        // Offense is the matchup assigner, and defense is any other player. This matches
        // GetPlayTypeForPlayer.
        return Instance.State.Players.FirstOrDefault(x => x.Id == State.MatchupAssignerRGamePlayerId);
    }

    public RGamePlayer GetDefensePlayer()
    {
        return Instance.State.Players.FirstOrDefault(x => x.Id != State.MatchupAssignerRGamePlayerId);
    }

    public PlayType GetPlayeTypeForPlayer(string rGamePlayerId)
    {
        return GetPlayTypeForPlayer(State.GetGamePlayerById(rGamePlayerId));
    }

    public PlayType GetPlayTypeForPlayer(RGamePlayer player)
    {
        // The matchup selector plays offense and the other player defense.
        return IsPlayerMatchupSelector(player) ? PlayType.Offense : PlayType.Defense;
    }

    public PlayType GetPlayTypeForLocalPlayer()
    {
        return GetPlayTypeForPlayer(GetLocalPlayer());
    }

    public PlayType GetPlayTypeForRemotePlayer()
    {
        return GetPlayTypeForPlayer(GetRemotePlayer());
    }

    public IEnumerable<RPlayerCardInstanceUIController> AllCourtPlayers()
    {
        // Each card's location is evaluated against the current state on every call.
        return _playerCardControllers.Values.Where(x => x.CardData.GetLocation(State) == CardLocation.Court);
    }
    #endregion

    #region MonoBehaviour

    protected void Awake()
    {
        _eventQueue = new Queue<EventData>();

        // Handlers are loaded in Awake, so they exist before Start launches the Dispatcher.
        LoadHandlers();
    }

    protected void Start()
    {
        StartCoroutine(Dispatcher());
    }

    protected void OnDestroy()
    {
        foreach (var cc in _playerCardControllers.Values)
        {
            cc.Destroy();
        }

        _playerCardControllers.Clear();
    }

    #endregion

    public void OnEngineEvent(EventData data)
    {
        // Only enqueues the event. Handling happens later in the Dispatcher, in arrival order.
        _eventQueue.Enqueue(data);
    }

    public int GetMillisecondsToSleep()
    {
        // Returns 100 while any event is waiting and 0 when the queue is empty.
        return _eventQueue.Count > 0 ? 100 : 0;
    }

    private IEnumerator Dispatcher()
    {
        while (true)
        {
            // Takes at most one event per pass. When the handler is paused or the queue is empty,
            // it waits one frame.
            if (_eventQueue.Count > 0 && !IsPaused)
            {
                EventData data = null;

                data = _eventQueue.Dequeue();

                // The handler's YieldInstruction finishes before the next event is taken. A null
                // result continues on the next frame.
                yield return Dispatch(data);
            }
            else
            {
                yield return null;
            }
        }
    }

    private YieldInstruction Dispatch(EventData data)
    {
        if (LogReceived)
        {
            Debug.Log(string.Format("RECEIVED {0}", data.GetType().Name));
        }

        IEngineEventHandler handler = null;
        // Matches on the exact runtime type, so an event subclass does not reach a handler keyed
        // by its base type.
        if (_handlers.TryGetValue(data.GetType(), out handler))
        {
            return handler.Dispatch(data);
        }
        else
        {
            if (LogDispatchFailures)
            {
                Debug.Log(string.Format("Record handler for {0} not found", data.GetType().Name));
            }
        }

        return null;
    }

    private bool IsPausable()
    {
        // Pausing is allowed only while a BaseLocalGame is in the scene and that game is not a
        // BaseAIFallbackGame.
        var localGame = FindObjectOfType<BaseLocalGame>();
        return localGame != null && !(localGame is BaseAIFallbackGame); // also dont allow during ai games
    }
}
