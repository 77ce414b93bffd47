/*
 * Low-level account API client. Every call takes a success callback and an error callback, and
 * also returns an IAsyncAPICall handle typed to the same response. Calls on the signed-in account
 * are typed with TLocalAccount, and calls about other accounts and friends with TRemoteAccount.
 * Authenticate and the parameterless GetAccount take no account id. The other methods take an
 * explicit accountId, so the caller must already hold one, normally from an earlier Authenticate
 * or GetAccount response. ProviderType names the identity providers that key friend lists.
 */
using System;
using System.Collections.Generic;

namespace OBDALIA.Renrevel.Account
{
    public enum ProviderType
    {
        NONE,
        FACEBOOK,
        GAMECENTER,
        RENREVEL,
        GAMECIRCLE,
        GOOGLEPLAY,
        STEAM
    }

    // Interface methods that query the Renrevel Account API
    public interface IAccountClient<TLocalAccount, TRemoteAccount> where TLocalAccount : BaseLocalAccount where TRemoteAccount : BaseRemoteAccount
    {
        /// <summary>
        /// Takes an array of provider entries, so one call can carry authentication data for
        /// several providers; upsert is passed through to the server as given.
        /// </summary>
        IAsyncAPICall<AccountResponse<TLocalAccount>> Authenticate(bool upsert, ProviderAuthData[] providerEntries, Action<AccountResponse<TLocalAccount>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<AccountResponse<TLocalAccount>> GetAccount(Action<AccountResponse<TLocalAccount>> callback, Action<APIError> errorCallback);
        /// <summary>
        /// Provider links change through an array of ProviderOperation values, so several providers
        /// can be altered in one request.
        /// </summary>
        IAsyncAPICall<AccountResponse<TLocalAccount>> UpdateProviders(ProviderOperation[] ops, string accountId, Action<AccountResponse<TLocalAccount>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<AccountResponse<TLocalAccount>> UpdateProfile(AccountProfile profile, string accountId, Action<AccountResponse<TLocalAccount>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<AccountResponse<TLocalAccount>> UpdateData(AccountData data, string accountId, Action<AccountResponse<TLocalAccount>> callback, Action<APIError> errorCallback);
        /// <summary>
        /// Device ids are qualified by a DeviceIdType, and the same type and id pair is passed to
        /// RemoveDeviceId to undo the addition.
        /// </summary>
        IAsyncAPICall<AccountResponse<TLocalAccount>> AddDeviceId(DeviceIdType deviceType, string deviceId, string accountId, Action<AccountResponse<TLocalAccount>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<AccountResponse<TLocalAccount>> RemoveDeviceId(DeviceIdType deviceType, string deviceId, string accountId, Action<AccountResponse<TLocalAccount>> callback, Action<APIError> errorCallback);
        /// <summary>
        /// Differs from the parameterless GetAccount only by the id argument, but answers with a
        /// TRemoteAccount response and not the local account type.
        /// </summary>
        IAsyncAPICall<AccountResponse<TRemoteAccount>> GetAccount(string accountId, Action<AccountResponse<TRemoteAccount>> callback, Action<APIError> errorCallback);
        /// <summary>
        /// Syncs several providers at once, with friend profiles keyed by ProviderType; the next
        /// overload covers a single provider and its array.
        /// </summary>
        IAsyncAPICall<FriendsResponse<TRemoteAccount>> SyncFriends(string accountId, Dictionary<ProviderType, ISocialNetworkFriendProfile[]> friends, Action<FriendsResponse<TRemoteAccount>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<FriendsResponse<TRemoteAccount>> SyncFriends(string accountId, ProviderType provider, ISocialNetworkFriendProfile[] friends, Action<FriendsResponse<TRemoteAccount>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<FriendsResponse<TRemoteAccount>> GetFriends(string accountId, Action<FriendsResponse<TRemoteAccount>> callback, Action<APIError> errorCallback);
    }
}
