/*
 * Tracks whether each friend account is online by combining pubsub presence events with a ping and
 * ping-back exchange on each account's own channel. Initialize subscribes to the local account's
 * channel and throws if that fails, then builds one presence entry per friend id. When the friend
 * list refreshes, existing entries carry over and new ids get a presence query and a ping.
 * Incoming pings, ping-backs, joins, leaves, timeouts and missed ping-backs update an entry.
 * FriendStatusUpdated fires only when an update actually changes the status.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using CoreExtensions;
using OBDALIA.Renrevel.Account;
using OBDALIA.ObjectRegistry;
using OBDALIA.Pubsub;
using OBDALIA.Utils;
using Logger = OBDALIA.Utils.Logger;

/// <summary>
/// Closes the generic service over Account and Peer and adds the non-generic IPresenceService
/// interface.
/// </summary>
public class PresenceService : PresenceService<Account, Peer>, IPresenceService
{
}

public class PresenceService<TLocalAccount, TRemoteAccount> :
            AuthenticatedBaseService<TLocalAccount>,
            IPresenceService<TRemoteAccount>
            where TLocalAccount : BaseLocalAccount
            where TRemoteAccount : BaseRemoteAccount
{
    [ObjectRegistryDependency]
    protected IPubsubService _pubsubService = null;

    [ObjectRegistryDependency]
    protected IAccountService<TLocalAccount, TRemoteAccount> _accountService = null;        

    /// <summary>
    /// One mutable record per friend account id; the constructor starts it OFFLINE, stamped with
    /// server time.
    /// </summary>
    protected class FriendPresenceEntry
    {
        public FriendPresenceEntry(string accountId)
        {
            AccountId = accountId;
            Update(PresenceStatus.OFFLINE);
        }

        public string AccountId { get; protected set; }

        public PresenceStatus Status { get; protected set; }
        public DateTime Timestamp { get; protected set; }

        /// <summary>
        /// Always stores the status and refreshes Timestamp, even when the status is unchanged. The
        /// return value tells the caller whether listeners should be notified.
        /// </summary>
        public bool Update(PresenceStatus status)
        {
            bool changed = 
                Status != status;

            Status = status;
            Timestamp = DateUtils.ServerTime;

            return changed;
        }
    }

    /// <summary>
    /// Replaced wholesale in OnFriendAccountsUpdated. Code holding a reference to the old
    /// dictionary does not see later additions.
    /// </summary>
    protected Dictionary<string, FriendPresenceEntry> _friendPresenceEntries = 
        new Dictionary<string, FriendPresenceEntry>();

    public event Action<TRemoteAccount, PresenceStatus> FriendStatusUpdated;

    /// <summary>
    /// Subscribing to the local account's own id means pings and ping-backs addressed to this
    /// player arrive through OnMessageReceived.
    /// </summary>
    protected override IEnumerator Initialize()
    {
        var subscribeOp = _pubsubService.Subscribe(_accountService.Account.Id);
        yield return this.WaitFor(subscribeOp);

        if (!subscribeOp.Value)
        {
            throw new Exception("Presence subscription failed.");
        }

        OnFriendAccountsUpdated(_accountService.FriendAccounts);
    }

    public void OnEnable()
    {
        _pubsubService.MessageReceived += OnMessageReceived;
        _pubsubService.PresenceReceived += OnPresenceReceived;
        _accountService.FriendAccountsUpdated += OnFriendAccountsUpdated;
    }

    public void OnDisable()
    {
        _pubsubService.MessageReceived -= OnMessageReceived;
        _pubsubService.PresenceReceived -= OnPresenceReceived;
        _accountService.FriendAccountsUpdated -= OnFriendAccountsUpdated;
    }

    /// <summary>
    /// EFFICIENCY: No matter how the specific get / set functions
    /// are written, we should not be triggering external call-backs
    /// unless something on our end has actually changed.
    /// </summary>
    protected void FireFriendStatusUpdate(FriendPresenceEntry entry)
    {
        if (null != FriendStatusUpdated)
        {
            string accountId = entry.AccountId;
            // The same id can appear under several providers, so every matching account in every
            // provider's array is reported, each with the entry's current status.
            foreach (var array in _accountService.FriendAccounts.Values)
            {
                var friends = new List<TRemoteAccount>(array);
                friends.FindAll(x => x.Id == accountId).ForEach(
                    x => FriendStatusUpdated(x, entry.Status)
                );
            }
        }
    }

    protected bool HasFriendPresenceEntry(string accountId)
    {
        return _friendPresenceEntries.ContainsKey(accountId);
    }

    /// <summary>
    /// Uses the dictionary indexer, so an unknown id throws; callers check HasFriendPresenceEntry
    /// first.
    /// </summary>
    protected FriendPresenceEntry GetFriendPresenceEntry(string accountId)
    {
        return _friendPresenceEntries[accountId];
    }

    /// <summary>
    /// Overwrites any existing entry for the id with a fresh OFFLINE one.
    /// </summary>
    protected FriendPresenceEntry CreateFriendPresenceEntry(string accountId)
    {
        _friendPresenceEntries[accountId] = 
            new FriendPresenceEntry(accountId);
        return _friendPresenceEntries[accountId];
    }

    /// <summary>
    /// UNKNOWN here means no entry exists, either because the id is not a current friend or because
    /// Initialize has not built the entries yet.
    /// </summary>
    public PresenceStatus GetFriendStatus(string accountId)
    {
        return HasFriendPresenceEntry(accountId) ?
            GetFriendPresenceEntry(accountId).Status :
            PresenceStatus.UNKNOWN;
    }

    /// <summary>
    /// Rebuilt on every read: each provider gets an array, possibly empty, of its friends whose
    /// entry is ONLINE.
    /// </summary>
    public Dictionary<ProviderType, TRemoteAccount[]> OnlineFriends
    {
        get 
        {
            var onlineFriends =
                new Dictionary<ProviderType, TRemoteAccount[]>();

            foreach (var pair in _accountService.FriendAccounts)
            {
                var list = new List<TRemoteAccount>(pair.Value);                
                onlineFriends[pair.Key] = list.FindAll(x => GetFriendStatus(x.Id) == PresenceStatus.ONLINE).ToArray();
            }

            return onlineFriends;
        }
    }

    public Dictionary<ProviderType, Dictionary<TRemoteAccount, PresenceStatus>> FriendStatuses
    {
        get
        {
            var friendStatuses = new Dictionary<ProviderType, Dictionary<TRemoteAccount, PresenceStatus>>();

            foreach (var pair in _accountService.FriendAccounts)
            {
                var statuses = new Dictionary<TRemoteAccount, PresenceStatus>();

                foreach (var account in pair.Value)
                {
                    statuses[account] = GetFriendStatus(account.Id);
                }

                // Providers with no friend accounts are left out here, unlike OnlineFriends, which
                // keeps an empty array for them.
                if (statuses.Count > 0)
                {
                    friendStatuses[pair.Key] = statuses;
                }
            }

            return friendStatuses;
        }
    }

    protected void OnMessageReceived(Message message)
    {
        Logger.Log(string.Format("<color=green>Pubsub Message Received: {0} from {1} on channel {2}</color>", message.Data.GetType().Name, message.SenderId, message.Channel));
        Logger.Log("Pubsub Message Received: " + message.Data.GetType().Name + " from " + message.SenderId + " on channel " + message.Channel);

        // Only handled when authenticated, and only for messages on the local account's channel
        // that it did not send itself, so its own traffic is ignored.
        if (_authService.AuthStatus == AuthenticationStatus.SUCCESS)
        {
            string account_id = _accountService.Account.Id;
            if (message.Channel == account_id && message.SenderId != account_id)
            {
                if (message.Data is PingMessageData)
                {
                    Logger.Log(string.Format("<color=green>PING received from: {0}</color>", message.SenderId));

                    // Send a ping-back
                    var pingData = (PingMessageData)message.Data;
                    // A ping is answered with its own id even when the sender is not a friend;
                    // only a friend's entry is updated.
                    _pubsubService.Publish(message.SenderId, new PingBackMessageData(pingData.PingId));

                    if (HasFriendPresenceEntry(message.SenderId))
                    {
                        var entry = GetFriendPresenceEntry(message.SenderId);
                        if (entry.Update(PresenceStatus.ONLINE))
                        {
                            FireFriendStatusUpdate(entry);
                        }
                    }
                }

                if (message.Data is PingBackMessageData)
                {
                    Logger.Log(string.Format("<color=green>PINGBACK received from: {0}</color>", message.SenderId));

                    if (HasFriendPresenceEntry(message.SenderId))
                    {
                        var entry = GetFriendPresenceEntry(message.SenderId);
                        if (entry.Update(PresenceStatus.ONLINE))
                        {
                            FireFriendStatusUpdate(entry);
                        }
                    }
                }
            }
        }
    }

    protected void OnPresenceReceived(Presence presence)
    {
        Logger.Log(string.Format("<color=green>Pubsub Presence Received: {0} from {1} on channel {2}</color>", presence.Action, presence.SenderId, presence.Channel));

        if (HasFriendPresenceEntry(presence.SenderId))
        {
            var entry = GetFriendPresenceEntry(presence.SenderId);

            // A JOIN that changes nothing falls through to the else, where the LEAVE/TIMEOUT test
            // fails, so no event fires. Presence from a non-friend is ignored.
            if((presence.Action == PresenceAction.JOIN) && entry.Update(PresenceStatus.ONLINE))
            {
                FireFriendStatusUpdate(entry);
            }
            else
            {
                if((presence.Action == PresenceAction.LEAVE || presence.Action == PresenceAction.TIMEOUT) && entry.Update(PresenceStatus.OFFLINE))
                {
                    FireFriendStatusUpdate(entry);
                }
            }
        }
    }

    /// <summary>
    /// A null list leaves the current entries untouched. Ids still present keep their entry object
    /// and status, removed ids are dropped, and new ids go through InitPresence.
    /// </summary>
    protected void OnFriendAccountsUpdated(Dictionary<ProviderType, TRemoteAccount[]> friends)
    {
        if(null != friends)
        {
            var oldEntries = _friendPresenceEntries;
            _friendPresenceEntries = new Dictionary<string, FriendPresenceEntry>();
            foreach (var pair in friends)
            {
                foreach (var x in pair.Value)
                {
                    string account_id = x.Id;
                    if(oldEntries.ContainsKey(account_id))
                    {
                        _friendPresenceEntries[account_id] = oldEntries[account_id];
                    }
                    else
                    {
                        InitPresence(account_id);
                    }
                }
            }
        }
    }

    /// <summary>
    /// The entry is created before the query and the ping start, so their results have an entry to
    /// update. The ping's returned operation is not awaited.
    /// </summary>
    protected void InitPresence(string accountId)
    {
        var entry = CreateFriendPresenceEntry(accountId);

        StartCoroutine(PubsubPresenceCoroutine(entry));

        SendPing(accountId, 5);
    }

    /// <summary>
    /// The entry changes only if the query succeeds and the entry still reads UNKNOWN; this path
    /// never raises FriendStatusUpdated.
    /// </summary>
    protected IEnumerator PubsubPresenceCoroutine(FriendPresenceEntry entry)
    {
        var op = _pubsubService.Presence(entry.AccountId);
        yield return this.WaitFor(op);

        // The spec gives us the enties in the presence response only if online
        if(op.Value && (entry.Status == PresenceStatus.UNKNOWN))
        {
            entry.Update(PresenceStatus.OFFLINE);
        }
    }

    public IAsyncOp<bool> SendPing(string target, int timeout = 5)
    {
        return this.AsyncOp<bool>(SendPingCoroutine(target, timeout));
    }

    protected IEnumerator SendPingCoroutine(string target, int timeout)
    {
        bool result = false;
        // A fresh GUID per ping lets the ping-back filter accept only the reply to this ping, not
        // a late reply to an earlier one.
        string id = Guid.NewGuid().ToString();
        Logger.Log(string.Format("<color=green>Sending Ping: {0} to {1}</color>", id, target));

        var pingCall = _pubsubService.Publish(target, new PingMessageData(id));
        yield return this.WaitFor(pingCall);

        if (pingCall.Value)
        {
            // Waits, with a limit of 10, for a ping-back on the local channel from the target that
            // echoes this id. A null value means none arrived.
            var pingBackWait = _pubsubService.WaitForMessage<PingBackMessageData>(
                x => x.Channel == _accountService.Account.Id && x.SenderId == target,
                d => d.PingId == id,
                10);

            yield return this.WaitFor(pingBackWait);

            // Only a missing ping-back marks the friend OFFLINE; a failed publish leaves the
            // status as it is.
            if (null == pingBackWait.Value)
            {
                Logger.Log(string.Format("<color=green>PingBack Timed Out: {0} to {1}</color>", id, target));

                if (HasFriendPresenceEntry(target))
                {
                    var entry = GetFriendPresenceEntry(target);
                    if (entry.Update(PresenceStatus.OFFLINE))
                    {
                        FireFriendStatusUpdate(entry);
                    }
                }
            }
            else
            {
                Logger.Log(string.Format("<color=green>PingBack Received: {0} to {1}</color>", id, target));
                result = true;
            }
        }
        else
        {
            Logger.Log(string.Format("<color=green>Ping Failed: {0} to {1}</color>", id, target));
        }

        // The result is true only when a matching ping-back arrived.
        yield return result;
    }

    /// <summary>
    /// The ping-back echoes the id of the ping it answers, which is how SendPingCoroutine pairs
    /// them.
    /// </summary>
    protected class PingMessageData
    {
        public PingMessageData()
        {
        }

        public PingMessageData(string id)
        {
            PingId = id;
        }

        public string PingId { get; set; }
    }

    protected class PingBackMessageData
    {
        public PingBackMessageData()
        {
        }

        public PingBackMessageData(string id)
        {
            PingId = id;
        }

        public string PingId { get; set; }
    }
}
