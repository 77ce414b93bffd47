/*
 * Pushes the local player's executed actions to the match data store in order and sends a periodic
 * heartbeat. The Processor setter subscribes to executed actions, and OnActionExecuted queues only
 * Player's. ProcessQueue pushes them one at a time, waiting for each push and its retries. Once a
 * push returns a completed game, later queued actions are dropped.
 */
using System.Collections;
using System.Collections.Generic;

using TC.CoreExtensions;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.ObjectRegistry;
using UnityEngine;

using GameGen = OBDALIA.Renrevel.Multiplayer.Generated;
using CoreExtensions;
using OBDALIA.Utils;

public class NetworkedUserActionQueue : MonoBehaviour
{
    [System.NonSerialized]
    private RGamePlayer _player;

    private NetworkedGameProcessor _processor;
    private Queue<NBAPlayerAction> _actionsToPush;
    private const float HEARTBEAT_INTERVAL = 10f;
    /// <summary>
    /// Set once a push returns a COMPLETED game; from then on every later push ends at once.
    /// </summary>
    private bool _gameCompleted = false;

    public RGamePlayer Player
    {
        get { return _player; }
        set { _player = value; }
    }

    public NetworkedGameProcessor Processor
    {
        get { return _processor; }
        set 
        { 
            _processor = value;

            // Subscribe to be notified when actions are executed locally so they can be
            // added to our queue to be pushed up
            if (_processor != null)
            {
                _processor.ActionExecuted += OnActionExecuted;
            }
        }
    }

    protected void Awake()
    {
        _actionsToPush = new Queue<NBAPlayerAction>();
    }

    protected void Start()
    {
        // RunPlayerHeartbeat reads Processor.Match on its first step, which runs inside this call,
        // so Processor must be set before Start.
        StartCoroutine(ProcessQueue());
        StartCoroutine(RunPlayerHeartbeat());
    }

    protected void OnDestroy()
    {
        if (_processor != null)
        {
            _processor.ActionExecuted -= OnActionExecuted;
        }
    }

    private void OnActionExecuted(NBAPlayerAction action)
    {
        // Actions from other players are ignored, so only this player's moves are pushed.
        if (action.RGamePlayerId != Player.Id)
            return;

        _actionsToPush.Enqueue(action);
    }

    private IEnumerator ProcessQueue()
    {
        while (true)
        {
            if (_actionsToPush.Count > 0)
            {
                NBAPlayerAction action = _actionsToPush.Dequeue();
                // The next dequeue waits until this push has finished, which keeps pushes in
                // execution order; at most one push starts per frame.
                yield return StartCoroutine(PushActionToDataStore(action));
            }

            // Idle while there are no more actions to push.
            yield return null;
        }
    }

    private IEnumerator RunPlayerHeartbeat()
    {
        WaitForSeconds wait = new WaitForSeconds(HEARTBEAT_INTERVAL);

        while (true)
        {
            // Sent once at start, then every HEARTBEAT_INTERVAL seconds (10).
            Processor.Match.Publish(new PlayerHeartbeatMessageData());
            yield return wait;
        }
    }

    // A custom coroutine is run so that actions are guaranteed to be pushed in order without a threading issue
    private IEnumerator PushActionToDataStore(NBAPlayerAction action)
    {
        int tries = 1;
        Game returned = null;

        // if game has completed, don't push any more moves
        if (_gameCompleted)
        {
            yield break;
        }

        // A null result counts as a failure and the same action is sent again; tries only feeds
        // the error log, and the loop ends only when a Game comes back.
        while (returned == null)
        {
            Debug.Log("<color=#FFAAAA>PUSHING ACTION</color> " + action.ToString());
            IAsyncOp<Game> op = Processor.Match.AddGameAction(action);
            yield return this.WaitFor(op);

            returned = op.Value;
            
            if (returned != null)
            {
                // The action is published to the match only after the store has accepted it, and
                // the push is not done until that publish finishes.
                yield return this.WaitFor(Processor.Match.Publish(new GameActionMessageData(Processor.Match.GameId, action)));

                if (returned.Status == GameStatus.COMPLETED)
                {
                    _gameCompleted = true;
                    break;
                }
            }
            else if (returned == null)
            {
                Debug.LogError("Save actions call failed tries=" + tries);
            }

            ++tries;
        }
    }
}
