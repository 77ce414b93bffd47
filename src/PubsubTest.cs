/*
 * Pub/sub test component. After authentication succeeds, it attaches a message handler and
 * subscribes to channel "test1", then unsubscribes. The string and error callbacks log what they
 * receive. OnSubscribeConnect and OnPublishSuccess also set the subscribed and published flags.
 */
using System;
using System.Collections;
using CoreExtensions;
using PubNubMessaging.Core;
using OBDALIA.ObjectRegistry;
using OBDALIA.Pubsub;
using UnityEngine;
using Logger = OBDALIA.Utils.Logger;

public class PubsubTest : MonoBehaviour, IObjectRegistryClient
{
    protected bool _connected;

    [ObjectRegistryDependency]
    protected IPubsubService _pubsub1;

    [ObjectRegistryDependency]
    protected IAccountService _accountService;

    [ObjectRegistryDependency]
    protected IAuthenticationService _authService;

    protected bool subscribed;
    protected bool published;

    public void Awake()
    {
        this.InjectObjectRegistryDependencies();
    }

    public void OnMessage(string o)
    {
        Logger.Log("OnMessage: " + o);
    }

    public void OnSubscribeConnect(string o)
    {
        Logger.Log("OnSubscribeConnect: " + o);
        this.subscribed = true;
    }

    public void OnSubscribeError(PubnubClientError error)
    {
        Logger.Log("OnSubscribeError: " + error.ToString());
    }

    public void OnPublishSuccess(string o)
    {
        Logger.Log("OnPublishSuccess: " + o);
        this.published = true;
    }

    public void OnPublishError(PubnubClientError error)
    {
        Logger.Log("OnPublishError: " + error.ToString());
    }

    public IEnumerator Start()
    {
        yield return this.WaitUntil(() => _authService.AuthStatus == AuthenticationStatus.SUCCESS);

        // Attached before subscribing, so messages that arrive while the subscription completes
        // reach OnMessage1.
        _pubsub1.MessageReceived += OnMessage1;

        yield return this.WaitFor(_pubsub1.Subscribe("test1"));

        yield return this.WaitFor(_pubsub1.Unsubscribe("test1"));
    }

    protected void OnMessage1(Message message)
    {
        // Logs only the runtime type name of the payload, not its contents.
        Logger.Log("OnMessage1: " + message.Data.GetType().Name);
    }

    protected void OnMessage2(Message message)
    {
        Logger.Log("OnMessage2: " + message.Data.GetType().Name);
    }
}
