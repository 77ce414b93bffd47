/*
 * Drives the remote opponent's side of a networked match by replaying their actions locally.
 * Pubsub messages on the match's game id channel either mark a heartbeat from another sender or
 * queue an action. PollForActions drains that queue every half second, fetches the match's action
 * record when pubsub stays silent, and concedes after a longer silence. OnApplicationPause
 * separately returns to the main menu when the app stayed paused too long.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using OBDALIA;
using OBDALIA.MELTANIAEngine;
using OBDALIA.MELTANIAEngine.Events;
using UnityEngine;
using OBDALIA.Pubsub;
using OBDALIA.Data;
using Pathfinding.Serialization.JsonFx;
using OBDALIA.MELTANIAEngine.Models;
using OBDALIA.NBAEngine.Models;
using MELTANIAPlayerAction = OBDALIA.NBAEngine.Events.NBAPlayerAction;
using CoreExtensions;
using ObjectRegistry = OBDALIA.ObjectRegistry;

public class RemoteGameController : GameController<NetworkedGameProcessor>
{
    const float POLLING_DELAY = 24f; // 24 cycles of 0.5s is 12 seconds.
    /// <summary>
    /// Counted in the same half-second cycles as POLLING_DELAY. More than 30 silent cycles, roughly
    /// 15 seconds, ends the game.
    /// </summary>
    const float TIMEOUT_LIMIT = 30f;
    const float CONCEDE_DELAY_TIMEOUT = 10f;    // seconds

    private IPubsubService _pubsubService;
    /// <summary>
    /// Filled by the pubsub callback and drained by PollForActions, which copies it to an array and
    /// clears it on each cycle.
    /// </summary>
    private Queue<MELTANIAPlayerAction> _receivedActions = new Queue<MELTANIAPlayerAction>();
    /// <summary>
    /// Ids of actions already handled. The same action can arrive both through pubsub and through
    /// the fetched record, and this list stops it from being applied twice.
    /// </summary>
    private List<string> _processedActions;
    private bool _heartbeatReceived;
    /// <summary>
    /// Time of the last pause or resume. It is compared with CONCEDE_DELAY_TIMEOUT when the app
    /// resumes.
    /// </summary>
    private DateTime _pausedTime;

    public RemoteGameController()
    {
    }

    protected void Start()
    {
        _processedActions = new List<string>();
        StartCoroutine(PollForActions());
    }

    protected override void Awake()
    {
        base.Awake();

        _pausedTime = DateTime.UtcNow;
        _pubsubService = ObjectRegistry.Registry.Find<IPubsubService>();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        _pubsubService.MessageReceived += OnPubsubMessage;
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        _pubsubService.MessageReceived -= OnPubsubMessage;
    }

    protected override void HandleJumpBall()
    {
    }

    protected override void HandleGameStart()
    {
    }

    protected override void HandlePrepMatchup()
    {

    }

    protected override void HandlePreFaceoff()
    {

    }

    protected override void HandleFaceoffCards()
    {

    }

    protected override void HandleGameEnd()
    {

    }

    protected override void HandleEndFaceoff()
    {
    }

    private void OnPubsubMessage(Message message)
    {

        // Messages for other matches are ignored. Heartbeats sent by this account don't count as
        // signs of the opponent.
        if (message.Channel == _processor.Match.GameId)
        {
            if (message.SenderId != Account.Instance.Id && message.Data is PlayerHeartbeatMessageData)
            {
                _heartbeatReceived = true;
            }

            if (message.Data is GameActionMessageData)
            {
                _receivedActions.Enqueue(((GameActionMessageData)message.Data).Action);
            }
        }
    }

    IEnumerator PollForActions()
    {
        WaitForSeconds wait = new WaitForSeconds(0.5f);
        int waitCycles = 0;
        // Position in the match's action record. It advances by the number of actions fetched, so
        // the next fetch starts after them.
        int recordIndex = 0;
        int timeoutCycles = 0;

        MELTANIAPlayerAction[] pendingActions = null;

        while (true)
        {
            waitCycles++;
            timeoutCycles++;

            if (_heartbeatReceived)
            {
                waitCycles = 0;
                timeoutCycles = 0;
                _heartbeatReceived = false;
            }

            pendingActions = null;
            if (_receivedActions.Count > 0)
            {
                pendingActions = _receivedActions.ToArray();
                _receivedActions.Clear();
                waitCycles = 0;
                timeoutCycles = 0;
            }

            // Only reached after more than 24 cycles with no heartbeat and no pubsub action,
            // because either one resets waitCycles. A fetch therefore never overwrites actions
            // received in the same cycle. A fetch doesn't reset waitCycles, so the record is
            // fetched again on every cycle until a heartbeat or a pubsub action arrives.
            if (waitCycles > POLLING_DELAY)
            {
                var getActions = _processor.Match.GetGameActions(recordIndex);
                yield return this.WaitFor(getActions);

                if (getActions.Value != null && getActions.Value.Length > 0)
                {
                    recordIndex += getActions.Value.Length;
                    pendingActions = getActions.Value;
                }
            }

            if (pendingActions != null && pendingActions.Length > 0)
            {
                foreach (var action in pendingActions)
                {
                    // Already played this action.
                    if (_processedActions.Contains(action.Id))
                        continue;

                    // Only the opponent's actions are performed.
                    if (action.RGamePlayerId == Player.Id)
                    {
                        // The action belongs to this controller's Player, so applying it also
                        // counts as a sign of life and resets the timeout.
                        timeoutCycles = 0;
                        GameProcessor.Instance.DoAction(action,false);
                    }

                    // Every new id is recorded whether or not it was applied, so it is not
                    // examined again.
                    _processedActions.Add(action.Id);
                }
            }

            yield return wait;

            // Checked after the wait. Once the phase is GameEnd, the opponent-left popup and
            // concede never trigger; otherwise break ends the coroutine after conceding.
            if (timeoutCycles > TIMEOUT_LIMIT && StateHandler.Instance.State.Phase != GamePhase.GameEnd)
            {
                var data = new GenericPopupData();
                data.TitleText = "GAME UPDATE";
                data.MessageText = "Your opponent left.";
                data.YesNo = false;
                PopupManager.Instance.Display<GenericPopupData, bool>(PopupManagerViews.GENERIC_POPUP, data);

                Concede();
                break;
            }
        }
    }

    public void OnApplicationPause(bool isPaused)
    {

        if (StateHandler.Instance.State.Phase != GamePhase.GameEnd)
        {
            if (!isPaused)
            {
                // Resuming after more than 10 seconds away loads the main menu with a conceding
                // message, while a shorter pause just restarts the timer. Nothing happens once the
                // phase is GameEnd.
                if ((DateTime.UtcNow - _pausedTime).TotalSeconds > CONCEDE_DELAY_TIMEOUT)
                {
                    SceneTransition.LoadSceneWithText("MainMenu", "CONCEDING GAME", true, true);
                }
                else
                {
                    _pausedTime = DateTime.UtcNow;
                }
            }
            else
            {
                _pausedTime = DateTime.UtcNow;
            }
        }
    }
}
