/*
 * Social network service managing providers keyed by ProviderType, also a registry client and
 * status-reporting service. It adds, finds and checks providers, lists connected or authenticated
 * ones, connects and refreshes connections, and clears all providers or all but one. Friend
 * profiles are exposed per provider.
 */
using System.Collections.Generic;
using OBDALIA.Renrevel.Account;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

namespace OBDALIA.Social
{
    public interface ISocialNetworkService<TAccount> : IObjectRegistryClient, IService
        where TAccount : BaseLocalAccount
    {
        bool HasProvider(ProviderType pt);
        /// <summary>
        /// uid is optional and defaults to null.
        /// </summary>
        INetworkProvider AddProvider(ProviderType pt, string uid = null);
        INetworkProvider GetProvider(ProviderType pt);
        INetworkProvider[] GetConnectedProviders();
        INetworkProvider[] GetAuthenticatedProviders();

        bool IsConnected(ProviderType pt);
        bool IsAuthenticated(ProviderType pt);
        IAsyncOp ConnectProvider(ProviderType pt);
        IAsyncOp RefreshConnections(ProviderEntry[] providerEntries);

        void ClearProviders();
        void ClearProvidersExcept(ProviderType exception);
        IAsyncOp RefreshProfileData();

        Dictionary<ProviderType, ISocialNetworkFriendProfile[]> FriendProfiles { get; }
    }
}
