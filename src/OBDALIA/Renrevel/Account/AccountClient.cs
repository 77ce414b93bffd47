/*
 * Sends account requests to the server through the inherited _connection and hands each reply to
 * the caller's callbacks, along with a protected virtual hook. Each public method builds a request
 * path and, for writes, a body. Reads go through GetObject and writes through UploadObject with an
 * HTTP verb. Each call returns whatever IAsyncAPICall the connection produces. Profile, data and
 * device-id updates send a one-element array holding a dictionary with op, path and value keys,
 * and friend sync sends one such entry per provider. Subclasses react to results by overriding the
 * On...Complete methods.
 */
using JsonFx.Json;
using System;
using System.Collections.Generic;
using OBDALIA.Serialization;
using OBDALIA.Renrevel;

namespace OBDALIA.Renrevel.Account
{
    /// <summary>
    /// Calls against the "me" path and the account-update calls are typed with TLocalAccount.
    /// Fetches by account id and the friend calls use TRemoteAccount.
    /// </summary>
    public class AccountClient<TServerMessage, TLocalAccount, TRemoteAccount> : BaseClient<TServerMessage>, IAccountClient<TLocalAccount, TRemoteAccount>
        where TServerMessage : class
        where TLocalAccount : BaseLocalAccount
        where TRemoteAccount : BaseRemoteAccount
    {
        /// <summary>
        /// Does no setup. The inherited _connection is never assigned in this class, so it must be
        /// populated before any request method runs.
        /// </summary>
        public AccountClient()
            : base()
        {
        }

        //
        // IAccountClient implementation
        //
        protected IAsyncAPICall<AccountResponse<TLocalAccount>> Authenticate(Requests.AuthenticationRequest request,
                Action<AccountResponse<TLocalAccount>> callback, Action<APIError> errorCallback)
        {
            // Takes a ready-made request body. The public overload below funnels into it, so a
            // subclass can post its own AuthenticationRequest to the same "authenticate" endpoint
            // with the same OnAuthenticationComplete hook.
            return _connection.UploadObject("authenticate", "POST", request,
                callback, errorCallback, OnAuthenticationComplete);
        }

        public IAsyncAPICall<AccountResponse<TLocalAccount>> Authenticate(bool upsert, ProviderAuthData[] providerEntries,
                Action<AccountResponse<TLocalAccount>> callback, Action<APIError> errorCallback)
        {
            // The app id comes from the connection's settings, not from the caller, so those
            // settings must be in place before authenticating. upsert and the provider entries are
            // copied into the request unchanged.
            Requests.AuthenticationRequest re = new Requests.AuthenticationRequest(_connection.Settings.AppId, upsert, providerEntries);
            return Authenticate(re, callback, errorCallback);
        }

        public IAsyncAPICall<AccountResponse<TLocalAccount>> GetAccount(Action<AccountResponse<TLocalAccount>> callback,
                Action<APIError> errorCallback)
        {
            // Requests the "me" path. Because the callback is typed with TLocalAccount, overload
            // resolution picks OnGetAccountComplete(AccountResponse<TLocalAccount>), whereas
            // GetAccount(accountId) picks the TRemoteAccount overload.
            return _connection.GetObject("me", callback, errorCallback, OnGetAccountComplete);
        }

        public IAsyncAPICall<AccountResponse<TLocalAccount>> UpdateProviders(ProviderOperation[] ops, string accountId,
                Action<AccountResponse<TLocalAccount>> callback, Action<APIError> errorCallback)
        {
            // string.Format turns a null accountId into an empty segment, giving
            // "accounts//providers". The ops array is sent as the whole PATCH body.
            string requestPath = string.Format("accounts/{0}/providers", accountId);
            return _connection.UploadObject(requestPath, "PATCH", ops, callback, errorCallback, OnUpdateAccountComplete);
        }

        public IAsyncAPICall<AccountResponse<TLocalAccount>> UpdateProfile(AccountProfile profile, string accountId,
                Action<AccountResponse<TLocalAccount>> callback, Action<APIError> errorCallback)
        {
            // The body is an array with one operation that replaces "/profile" with the full
            // profile object. It passes the same OnUpdateAccountComplete hook as the other account
            // PATCH calls.
            Dictionary<string, object> profileOperation = new Dictionary<string, object> { { "op", "replace" },
                    { "path", "/profile" }, { "value", profile } };

            return _connection.UploadObject("accounts/" + accountId, "PATCH", new object[] { profileOperation },
                    callback, errorCallback, OnUpdateAccountComplete);
        }

        public IAsyncAPICall<AccountResponse<TLocalAccount>> UpdateData(AccountData data, string accountId,
                Action<AccountResponse<TLocalAccount>> callback, Action<APIError> errorCallback)
        {
            // Same shape as UpdateProfile, but it targets "/data" and sends the whole AccountData
            // object as the value.
            Dictionary<string, object> tutorialStepsOperation = new Dictionary<string, object> { { "op", "replace" },
                    { "path", "/data" }, { "value", data } };

            return _connection.UploadObject("accounts/" + accountId, "PATCH", new object[] { tutorialStepsOperation },
                    callback, errorCallback, OnUpdateAccountComplete);
        }

        public IAsyncAPICall<AccountResponse<TLocalAccount>> AddDeviceId(DeviceIdType deviceType, string deviceId, string accountId,
                Action<AccountResponse<TLocalAccount>> callback, Action<APIError> errorCallback)
        {
            // The path appends deviceType.Name, so a type whose Name is "ios" targets
            // "/device_ids/ios". The op is "add" and the value is the raw deviceId.
            Dictionary<string, object> deviceIdOperation = new Dictionary<string, object> { { "op", "add" },
                    { "path", "/device_ids/" + deviceType.Name }, { "value", deviceId } };

            return _connection.UploadObject("accounts/" + accountId, "PATCH", new object[] { deviceIdOperation },
                    callback, errorCallback, OnUpdateAccountComplete);
        }

        public IAsyncAPICall<AccountResponse<TLocalAccount>> RemoveDeviceId(DeviceIdType deviceType, string deviceId, string accountId,
                Action<AccountResponse<TLocalAccount>> callback, Action<APIError> errorCallback)
        {
            // Mirrors AddDeviceId with op "remove". The value still carries deviceId, and the
            // endpoint and path are built the same way.
            Dictionary<string, object> deviceIdOperation = new Dictionary<string, object> { { "op", "remove" },
                    { "path", "/device_ids/" + deviceType.Name }, { "value", deviceId } };

            return _connection.UploadObject("accounts/" + accountId, "PATCH", new object[] { deviceIdOperation },
                    callback, errorCallback, OnUpdateAccountComplete);
        }

        public IAsyncAPICall<AccountResponse<TRemoteAccount>> GetAccount(string accountId, Action<AccountResponse<TRemoteAccount>> callback,
                Action<APIError> errorCallback)
        {
            // Fetches an account by id. The result is declared as TRemoteAccount, so members that
            // only BaseLocalAccount adds, such as AuthToken, aren't reachable through that type.
            return _connection.GetObject("accounts/" + accountId, callback, errorCallback, OnGetAccountComplete);
        }

        protected IAsyncAPICall<FriendsResponse<TRemoteAccount>> SyncFriends(string accountId, object[] ops,
                Action<FriendsResponse<TRemoteAccount>> callback, Action<APIError> errorCallback)
        {
            string requestPath = string.Format("accounts/{0}/friends", accountId);
            // Lowest-level friend sync. ops is sent unchanged as the PATCH body to
            // "accounts/{id}/friends". Both public overloads end here, so they share the
            // OnSyncFriendsComplete hook.
            return _connection.UploadObject(requestPath, "PATCH", ops, callback, errorCallback, OnSyncFriendsComplete);
        }

        public IAsyncAPICall<FriendsResponse<TRemoteAccount>> SyncFriends(string accountId, Dictionary<ProviderType,
                ISocialNetworkFriendProfile[]> friends, Action<FriendsResponse<TRemoteAccount>> callback,
                Action<APIError> errorCallback)
        {
            // Builds one replace operation per provider key. For example, a key whose ToString is
            // "Abc" mapped to friends with Uids "1" and "2" yields op "replace", path "/abc",
            // value ["1","2"]. An empty dictionary sends an empty array. A null dictionary or a
            // null friend array throws before any request is made.
            List<Dictionary<string, object>> friendsOps = new List<Dictionary<string, object>>();
            foreach (KeyValuePair<ProviderType, ISocialNetworkFriendProfile[]> providerFriends in friends)
            {
                // Lower-casing the key's ToString makes the path independent of the provider
                // type's casing. The dictionary's enumeration order sets the order of the
                // operations.
                string safeProviderName = "/" + providerFriends.Key.ToString().ToLower();

                List<string> uids = new List<string>();
                foreach (ISocialNetworkFriendProfile friend in providerFriends.Value)
                {
                    // Duplicate Uids are kept in the order they appear.
                    uids.Add(friend.Uid);
                }

                friendsOps.Add(new Dictionary<string, object> { { "op", "replace" }, { "path", safeProviderName }, { "value", uids } });
            }

            return SyncFriends(accountId, friendsOps.ToArray(), callback, errorCallback);
        }

        public IAsyncAPICall<FriendsResponse<TRemoteAccount>> SyncFriends(string accountId, ProviderType provider,
                ISocialNetworkFriendProfile[] friends, Action<FriendsResponse<TRemoteAccount>> callback, Action<APIError> errorCallback)
        {
            // Wraps the single provider in a one-entry map so the same operation building applies.
            Dictionary<ProviderType, ISocialNetworkFriendProfile[]> friendsMap = new Dictionary<ProviderType, ISocialNetworkFriendProfile[]>
            {
                { provider, friends }
            };
            return SyncFriends(accountId, friendsMap, callback, errorCallback);
        }

        public IAsyncAPICall<FriendsResponse<TRemoteAccount>> GetFriends(string accountId, Action<FriendsResponse<TRemoteAccount>> callback,
                Action<APIError> errorCallback)
        {
            string requestPath = string.Format("accounts/{0}/friends", accountId);
            // Uses a GetObject overload with an extra null argument and passes null where the
            // other reads pass a completion hook, so no overridable method is involved in this
            // read.
            return _connection.GetObject(requestPath, null, callback, errorCallback, null);
        }

        //
        // Callbacks for Account operations
        //
        protected virtual void OnAuthenticationComplete(AccountResponse<TLocalAccount> response)
        {
        }

        /// <summary>
        /// The two OnGetAccountComplete overloads differ only by response type. Which one a
        /// GetAccount call uses is fixed at compile time by that call's callback type.
        /// </summary>
        protected virtual void OnGetAccountComplete(AccountResponse<TRemoteAccount> response)
        {
        }

        protected virtual void OnGetAccountComplete(AccountResponse<TLocalAccount> response)
        {
        }

        protected virtual void OnUpdateAccountComplete(AccountResponse<TLocalAccount> response)
        {
        }

        protected virtual void OnSyncFriendsComplete(FriendsResponse<TRemoteAccount> response)
        {
        }

        //
        // Request definitions for Account operations
        //
        protected class Requests
        {
            /// <summary>
            /// Body for the "authenticate" POST. Its properties are set only by the constructor,
            /// and the provider array is serialized under the JSON name "providers".
            /// </summary>
            public class AuthenticationRequest
            {
                public AuthenticationRequest(int appId, bool upsert, ProviderAuthData[] providerAuthData)
                {
                    this.AppId = appId;
                    this.Upsert = upsert;
                    this.ProviderAuthData = providerAuthData;
                }

                public int AppId
                {
                    get;
                    private set;
                }

                public bool Upsert
                {
                    get;
                    private set;
                }

                [JsonName("providers", JsonNameAttribute.ReadWriteMode.ReadWrite)]
                public ProviderAuthData[] ProviderAuthData
                {
                    get;
                    private set;
                }
            }
        }
    }
}
