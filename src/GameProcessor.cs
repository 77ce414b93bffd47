using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using OBDALIA.Utils;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.NBAEngine.Events;

/// <summary>
/// This class retrieves the PlayerActions from the queue and sends them for processing using the 
/// Runtime library.
/// </summary>
[Serializable]
public class GameProcessor : MonoBehaviour
{
    public bool EnableLogging;

    // Public members

    /// <summary>
    /// This is the singleton reference, useful if the game play doesn't require
    /// two NBAGame on scene at the same time (ie 1V1 player vs AI)
    /// </summary>
    public static GameProcessor Instance { get; private set; }

    /// <summary>
    /// When an action is processed this event is fired
    /// </summary>
    public event Action<NBAPlayerAction> ActionExecuted
    {
        add { _actionExecutedHandler += value; }
        remove { _actionExecutedHandler -= value; }
    }

    /// <summary>
    /// Directives for the game engine logic
    /// </summary>
    [NonSerialized]
    public GameEngineDirectives EngineDirectives;

    // Private members

    [NonSerialized]
    private PriorityQueue<ActionWrapper> _actionQueue; // Actions are queued here for processing

    private int _nextActionIndex;
    // A huge hack to make our app work with CCG Engine's action processing ordering.
    // Since CCG Engine orders actions with equal faceoff indexes randomly, the action ordering
    // on locally created game is often messed up. For example if we created the model cards first
    // and then action cards, these actions will be ordered randomly for faceoff indexes. Particularly,
    // a ModelCard(direction=0,faceoffIndex=0,x=-3,z=2) might be executed before a
    // ActionCard(direction=0,faceoffIndex=0,x=-3,z=3), which will cause the model card to go to
    // the wrong position.
    // To overcome this issue, we use UserActionIndex property of the action and order the actions
    // by the UserActionIndex for CCG Engine. This property defaults to zero in CCG Engine, which
    // is ordered randomly with other actions. But when we set it to a counter at creation time,
    // the algorithm becomes deterministic and designer can rely on the creation order of the actions.

    private Action<NBAPlayerAction> _actionExecutedHandler = (gge) => { };

    [NonSerialized]
    private GameState _state;

    public GameState State
    {
        get { return _state; }
        protected set
        {
            _state = value;
        }
    }

    /// <summary>
    /// Initialize the MonoBehaviour
    /// </summary>
    /// <returns>GameProcessor</returns>
    public static T Init<T>(
        GameState initialGameState,
        GameEngineDirectives engineDirectives
    ) where T : GameProcessor
    {
        // Instance always points to the processor from the most recent Init call.
        T instance = ObjMgr.GetOrCreateSingleton<T>();

        Instance = instance;
        Instance.Load(initialGameState, engineDirectives);

        return instance;
    }

    public T CreateAction<T>(string rGamePlayerId) where T : NBAPlayerAction, new()
    {
        T result = new T();
        result.Phase = State.Phase;
        result.Quarter = State.Quarter;
        result.FaceoffIndex = State.FaceoffIndex;

        result.RGamePlayerId = rGamePlayerId;
        // The counter belongs to this processor and starts at zero. Every created action gets a
        // distinct, increasing index that CompareTo uses for actions of the same player.
        result.UserActionIndex = _nextActionIndex++;
        return result;
    }

    /// <summary>
    /// Queues the action to be sent for processing
    /// </summary>
    public virtual void DoAction(NBAPlayerAction action, bool simulateAfterProcessing = false)
    {
        if (EnableLogging)
            Debug.Log(string.Format("<color=lightblue>Queueing action in </color><color=red>{1}</color> <color=white>{0}</color>", action.ToString(), State.Phase));

        // Queue time is the final tiebreak between different players' actions that share quarter,
        // faceoff index and phase.
        action.QueuedOn = DateTime.Now;
        _actionQueue.Enqueue(new ActionWrapper { Action = action, SimulationAfterProcessing = simulateAfterProcessing });
        // This fires when the action is queued, before the engine has run it.
        _actionExecutedHandler(action);
    }

    public MeterMeta GetMeterDataForFaceoffIndex(int index)
    {
        // A fresh engine is built over the current state on every call.
        var engine = new GameEngine(State, EngineDirectives);
        return engine.GetMeterDataForFaceoffIndex(index);
    }

    private void SimulateMeterDataForFaceoffIndex(NBAPlayerAction action, int faceoffIndex, Action<MeterMeta> callback)
    {
        StartCoroutine(SimulateMeterDataForFaceoffIndexCo(action, faceoffIndex, callback));
    }

    private IEnumerator SimulateMeterDataForFaceoffIndexCo(NBAPlayerAction action, int faceoffIndex, Action<MeterMeta> callback)
    {
        if (action == null || callback == null)
            yield break;

        // The simulation runs on a separate proxy. On an exception, the callback is never invoked.
        EngineProxy proxy = new EngineProxy(State, EngineDirectives);
        proxy.SimulateAction(action, null);
        while (!proxy.Done) yield return null;
        if (proxy.Exception != null)
            Debug.LogError(proxy.Exception);
        else
        {
            // Meter data is read from the simulated state, not from State.
            GameEngine engine = new GameEngine(proxy.State, EngineDirectives);
            var data = engine.GetMeterDataForFaceoffIndex(faceoffIndex);
            callback(data);
        }
    }

    #region MonoBehaviour

    protected virtual void Awake()
    {
        // The queue must exist before Load starts ProcessActionQueue.
        _actionQueue = new PriorityQueue<ActionWrapper>();
    }

    protected virtual void Load(GameState startingGameState, GameEngineDirectives engineDirectives)
    {
        EngineDirectives = engineDirectives;
        State = startingGameState;
        // State is assigned before the handler is initialised with it and before the processing
        // loop starts.
        StateHandler.Instance.InitState(State);
        StartCoroutine(ProcessActionQueue());
    }

    private IEnumerator ProcessActionQueue()
    {
        // Polling interval. It is used both when the queue is empty and when the head action is
        // not yet due.
        var waitFrame = new WaitForSeconds(0.1f);

        // The queue is not drained until the state handler has finished preparing for events.
        yield return StartCoroutine(StateHandler.Instance.PrepForEvents());

        while (true)
        {
            if (_actionQueue.Count() > 0)
            {
                ActionWrapper wrappedAction = _actionQueue.Peek();
                NBAPlayerAction action = wrappedAction.Action;

                // The head of the queue waits if quarter, faceoff index and phase, compared in
                // that order, are ahead of the current state. So an action with a later faceoff
                // index waits even if its phase is earlier. Nothing behind the
                // head runs while it waits.
                if (action.Quarter > State.Quarter ||
                    (action.Quarter == State.Quarter &&
                     (action.FaceoffIndex > State.FaceoffIndex ||
                      (action.FaceoffIndex == State.FaceoffIndex && action.Phase > State.Phase))))
                {
                    if (EnableLogging)
                        Debug.LogWarning(
                            $"Currently in {State.Quarter}.{State.FaceoffIndex}.{State.Phase} " +
                            $"ActionQueue.Count={_actionQueue.Count()} ActionHead={wrappedAction.Action}"
                        );
                    yield return waitFrame;
                }
                else
                {
                    wrappedAction = _actionQueue.Dequeue();
                    action = wrappedAction.Action;

                    if (EnableLogging)
                        Debug.Log(string.Format("<color=lightblue>Processing action in </color><color=red>{1}</color> <color=white>{0}</color>", action.ToString(), State.Phase));
                    // Actions run one at a time. The next one is not inspected until this one has
                    // finished.
                    yield return StartCoroutine(ProcessAction(action));
                }
            }
            else
                yield return waitFrame;
        }
    }

    /// <summary>
    /// Processes the action and persists any local changes.
    /// </summary>
    /// <param name="action">Action.</param>
    protected virtual IEnumerator ProcessAction(NBAPlayerAction action)
    {
        EngineProxy proxy = new EngineProxy(State, EngineDirectives);
        proxy.ProcessAction(action, StateHandler.Instance);
        while (!proxy.Done) yield return null;
        // A failed action is only logged. The loop then moves on to the next action.
        if (proxy.Exception != null)
            Debug.LogError(proxy.Exception);
    }

    #endregion

    private class ActionWrapper : IComparable<ActionWrapper>
    {
        public NBAPlayerAction Action;
        public bool SimulationAfterProcessing;

        #region IComparable

        /// <summary>
        /// Ordering rule. Two actions from the same player compare only by creation index, so one
        /// player's moves run in the order CreateAction made them, whatever their quarter, faceoff
        /// or phase. Actions from different players compare by quarter, then faceoff index, then
        /// phase, then queue time.
        /// </summary>
        public int CompareTo(ActionWrapper other)
        {
            if (Action.RGamePlayerId == other.Action.RGamePlayerId)
            {
                if (Action.UserActionIndex < other.Action.UserActionIndex) return -1;
                if (Action.UserActionIndex > other.Action.UserActionIndex) return 1;
                return 0;
            }

            if (Action.Quarter < other.Action.Quarter) return -1;
            if (Action.Quarter > other.Action.Quarter) return 1;

            if (Action.FaceoffIndex < other.Action.FaceoffIndex) return -1;
            if (Action.FaceoffIndex > other.Action.FaceoffIndex) return 1;

            if (Action.Phase < other.Action.Phase) return -1;
            if (Action.Phase > other.Action.Phase) return 1;

            if (Action.QueuedOn < other.Action.QueuedOn) return -1;
            if (Action.QueuedOn > other.Action.QueuedOn) return 1;

            return 0;
        }

        #endregion
    }
}
