/*
 * Account service over the account API. It holds the current local account, auth token, picture
 * and friend accounts as shared state, and signals changes through AccountUpdated and
 * FriendAccountsUpdated. Unlike IAccountClient its calls take neither an account id nor callbacks,
 * so results come back only through the returned IAsyncAPICall.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace OBDALIA.Renrevel.Account
{
    public interface IAccountService<TLocalAccount, TRemoteAccount>
        where TLocalAccount : BaseLocalAccount
        where TRemoteAccount : BaseRemoteAccount
    {
        event Action<TLocalAccount> AccountUpdated;
        event Action<Dictionary<ProviderType, TRemoteAccount[]>> FriendAccountsUpdated;

        TLocalAccount Account { get; }
        string AuthToken { get; }
        Texture2D AccountPicture { get; }
        void ResetAccount();
        /// <summary>
        /// Keyed by provider, in the same shape that FriendAccountsUpdated carries.
        /// </summary>
        Dictionary<ProviderType, TRemoteAccount[]> FriendAccounts { get; }

        /// <summary>
        /// upsert defaults to false when omitted.
        /// </summary>
        IAsyncAPICall<AccountResponse<TLocalAccount>> Authenticate(ProviderAuthData[] providerEntries, bool upsert = false);
        IAsyncAPICall<AccountResponse<TLocalAccount>> RefreshAccount();
        /// <summary>
        /// Adding a provider needs its full auth data, while RemoveProvider needs only the provider
        /// type.
        /// </summary>
        IAsyncAPICall<AccountResponse<TLocalAccount>> AddProvider(ProviderAuthData providerData);
        IAsyncAPICall<AccountResponse<TLocalAccount>> RemoveProvider(ProviderType provider);
        IAsyncAPICall<AccountResponse<TLocalAccount>> AddDeviceId(DeviceIdType deviceType, string id);
        IAsyncAPICall<AccountResponse<TLocalAccount>> RemoveDeviceId(DeviceIdType deviceType, string id);
        IAsyncAPICall<AccountResponse<TLocalAccount>> UpdateData(AccountData data);
        IAsyncAPICall<AccountResponse<TLocalAccount>> UpdateProfile(AccountProfile profile);
        IAsyncAPICall<AccountResponse<TRemoteAccount>> GetAccount(string id);
        /// <summary>
        /// The two overloads mirror the client's SyncFriends: several providers keyed by type, or
        /// one provider with its array.
        /// </summary>
        IAsyncAPICall<FriendsResponse<TRemoteAccount>> UpdateFriendProfiles(Dictionary<ProviderType, ISocialNetworkFriendProfile[]> friends);
        IAsyncAPICall<FriendsResponse<TRemoteAccount>> UpdateFriendProfiles(ProviderType providerType, ISocialNetworkFriendProfile[] friends);
        IAsyncAPICall<FriendsResponse<TRemoteAccount>> RefreshFriendAccounts();
    }
}
