/*
 * Reacts to lost connectivity, failed API calls and service start-up failures by showing a wait
 * popup or sending the app to a restart scene. Awake injects the connection and reachability
 * dependencies, and these must exist before OnEnable subscribes to their events. OnDisable removes
 * the same handlers. Two flags hold shared state: _waiting stops more than one offline popup at a
 * time, and _restarting lets only the first restart request go through. The
 * "disable_error_handler" admin setting silences every path.
 */
using System.Collections;
using CoreExtensions;
using TC.AppConfig;
using OBDALIA.Renrevel;
using OBDALIA.ObjectRegistry;
using OBDALIA.Reachability;
using TC.Serialization;
using OBDALIA.Utils;
using UnityEngine;
using Logger = OBDALIA.Utils.Logger;

public class ErrorHandler : ErrorHandler<ServerMessage>
{
    public ErrorHandler()
    {
    }
}

/// <summary>
/// TServerMessage is the message type of the injected server connection.
/// </summary>
public abstract class ErrorHandler<TServerMessage> : MonoBehaviour, IObjectRegistryClient
    where TServerMessage : class
{
    [ObjectRegistryDependency]
    protected IServerConnection<TServerMessage> _connection;
    [ObjectRegistryDependency]
    protected IReachability _reachability;
    protected bool _waiting = false;
    protected bool _restarting = false;
    /// <summary>
    /// Number of seconds WaitForConnection polls before it gives up and restarts.
    /// </summary>
    protected float _waitTime = 30;

    protected ErrorHandler()
    {
    }

    public void Awake()
    {
        this.InjectObjectRegistryDependencies();
    }

    public void OnEnable()
    {
        _connection.CallFailed += OnCallFailed;
        _reachability.StatusUpdated += OnNetworkStatusUpdated;
        BaseService.InitFailed += OnServiceInitFailed;
    }

    public void OnDisable()
    {
        _connection.CallFailed -= OnCallFailed;
        _reachability.StatusUpdated -= OnNetworkStatusUpdated;
        BaseService.InitFailed -= OnServiceInitFailed;
    }

    /// <summary>
    /// If the connection drops again while a popup is up, no second popup opens, because _waiting
    /// stays true until the connection is back.
    /// </summary>
    protected void OnNetworkStatusUpdated(NetworkStatus status)
    {
        if (status == NetworkStatus.OFFLINE && !_waiting && !AdminSettings.IsSet("disable_error_handler"))
        {
            _waiting = true;
            PopupManager.Instance.Display<WaitMessagePopup.InputData, bool>(PopupManagerViews.WAIT_MESSAGE_POPUP,
                new WaitMessagePopup.InputData("Connection Lost", "Waiting for internet connection...", this.AsyncOp(WaitForConnection())));
        }
    }

    /// <summary>
    /// Checks reachability once per frame and adds Time.deltaTime to the elapsed time, so the limit
    /// is about 30 seconds of real time. On timeout _waiting is never cleared, which keeps further
    /// offline popups from opening while the restart runs.
    /// </summary>
    protected IEnumerator WaitForConnection()
    {
        for (float elapsedTime = 0; elapsedTime < _waitTime; elapsedTime += Time.deltaTime)
        {
            if (_reachability.Status == NetworkStatus.ONLINE)
            {
                _waiting = false;
                yield break;
            }
            yield return null;
        }
        Restart("Network Failure", "Internet connection is unavailable. Check your network settings and restart. If problems persist, please contact:\nsupport@gamestudio.example");
    }

    protected void OnServiceInitFailed(IService service)
    {
        if (AdminSettings.IsSet("disable_error_handler"))
        {
            return;
        }
        Logger.LogError("Service " + service.GetType().Name + " failed to initialize...");
        Restart("Fatal Error", "An unrecoverable error has occurred, and the app must restart. If problems persist, please contact:\nsupport@gamestudio.example");
    }

    /// <summary>
    /// Any call after the first is ignored, including calls with a different title or message.
    /// </summary>
    public void Restart(string title, string message)
    {
        if (!_restarting)
        {
            _restarting = true;
            StartCoroutine(RestartCoroutine(title, message));
        }
    }

    /// <summary>
    /// Waits until any scene transition in progress has finished before handing off to
    /// RestartController.
    /// </summary>
    protected IEnumerator RestartCoroutine(string title, string message)
    {
        Logger.Log("Switching to restart scene...");
        while (SceneTransition.InProgress)
        {
            yield return null;
        }
        RestartController.RestartApp(new RestartController.DisplayData(title, message));
    }

    protected void OnCallFailed(APIError error)
    {
        if (AdminSettings.IsSet("disable_error_handler"))
        {
            return;
        }
        Logger.Log("API call failed: " + error.Message);

        // Only status codes 306 and 408 cause a restart. Every other failure is just logged.
        switch ((int)error.StatusCode)
        {
            case 306:
            case 408:
                Restart("Server Error", "An error occurred while communicating with the server, and the app must restart. If problems persist, please contact:\nsupport@gamestudio.example");
                break;
        }
    }
}
