/*
 * Tracks friend presence per provider. It offers status lookup by account id, online friend lists,
 * a status-change event, and an asynchronous ping with a default timeout of 5.
 */
using System;
using System.Collections.Generic;

using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using GP = OBDALIA.Renrevel;
using GPA = OBDALIA.Renrevel.Account;

public enum PresenceStatus { UNKNOWN, OFFLINE, ONLINE }

public interface IPresenceService<TRemoteAccount> : IObjectRegistryClient, IService where TRemoteAccount : GPA.BaseRemoteAccount
{
    event Action<TRemoteAccount, PresenceStatus> FriendStatusUpdated;

    PresenceStatus GetFriendStatus(string accountId);

    Dictionary<GPA.ProviderType, TRemoteAccount[]> OnlineFriends { get; }
    Dictionary<GPA.ProviderType, Dictionary<TRemoteAccount, PresenceStatus>> FriendStatuses { get; }

    IAsyncOp<bool> SendPing(string target, int timeout = 5);
}
