/*
 * Records when the app was entered in Start. When a non-empty push device id arrives, it waits
 * until the account and pubsub services are ready and then re-registers the id with the account
 * service. Dependencies are injected in Awake through Registry, so they are in place before Start
 * or any coroutine runs. Incoming remote notifications are flagged for auto-loading when they
 * arrive within one second of the recorded entry time.
 */
using UnityEngine;
using System.Collections;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using OBDALIA.Renrevel;
using OBDALIA.Pubsub;
using TC;
using System;
using System.Collections.Generic;
using CoreExtensions;
using Logger = OBDALIA.Utils.Logger;

public class PushRegistrar : MonoBehaviour 
{
    
    private DateTime _lastEntryToApp;

    [ObjectRegistryDependency]
    private IAccountService _accountService;
    [ObjectRegistryDependency]
    protected IPubsubService _pubsubService;

    public PushRegistrar()
    {

    }

    public void Awake()
    {
        Registry.InjectDependencies(this);
    }

	public void OnApplicationPause(bool pause)
    {
    }

    public void Start()
    {
        _lastEntryToApp = DateTime.UtcNow;
    }

    protected IEnumerator StartCo()
    {
        yield return null;
    }

    public void OnEnable()
    {
    }

    public void OnDisable()
    {
    }

    private void OnRemoteRegistrationFailed(String error)
    {
        Logger.LogError.Invoke("PushRegistrar.OnRemoteRegistrationFailed: " + error);
    }

    private void OnRemoteRegistrationSucceeded(String deviceId)
    {
        // A null or empty id is ignored, so no coroutine starts and the account is not touched.
        if (String.IsNullOrEmpty(deviceId))
        {
            return;
        }

        StartCoroutine(UpdateDeviceIdsWhenAvailable(deviceId));
    }

    private IEnumerator UpdateDeviceIdsWhenAvailable(String deviceId)
    {
        Logger.Log.Invoke("PushRegistrar - Received push device ID: " + deviceId);

        // WaitUntil polls this each time until both an account exists and pubsub reports ready. It
        // reads the injected fields, so it depends on Awake having run.
        AsyncCondition condition = new AsyncCondition(() => {
            return _accountService.Account != null && _pubsubService.IsReady;
        });

        yield return this.WaitUntil(condition);

        OBDALIA.Renrevel.Account.DeviceIdType type = GetDeviceIdType();

        // The id is removed before it is added, so registering the same id again goes through the
        // same remove-then-add sequence each time.
        _accountService.RemoveDeviceId(type, deviceId);
        _accountService.AddDeviceId(type, deviceId);
    }

    private OBDALIA.Renrevel.Account.DeviceIdType GetDeviceIdType()
    {
        OBDALIA.Renrevel.Account.DeviceIdType deviceIdType = null;

        if (deviceIdType == null)
        {
            Logger.LogError.Invoke("PushRegistrar - Something went wrong with getting the DeviceIdType, maybe you are in the editor?");
        }

        return deviceIdType;
    }

    private void ProcessNotificationValues(IDictionary values, bool autoLoad)
    {
    }

    private void OnRemoteNotificationReceived(IDictionary values)
    {
        Logger.Log.Invoke("PushRegistrar - OnRemoteNotificationReceived");

        // The notification counts as having opened the app if it arrives less than 1000 ms after
        // _lastEntryToApp: at 400 ms autoLoad is true, and at 1500 ms it is false.
        TimeSpan difference = DateTime.UtcNow - _lastEntryToApp;
        bool autoLoad = difference.TotalMilliseconds < 1000f;

        ProcessNotificationValues(values, autoLoad);
    }
}
