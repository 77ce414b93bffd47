/*
 * Keeps one network provider per ProviderType and coordinates them as a group: registering,
 * connecting in parallel, checking connections against stored uids, clearing and profile refresh.
 * Providers come from ProviderFactory and live in _networkProviders, which every query and
 * operation reads. RefreshConnections is the main path: it registers each entry's provider,
 * connects them all, then marks a provider authenticated only when its uid matches the stored one.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;
using OBDALIA.Renrevel.Account;
using CoreExtensions;

namespace OBDALIA.Social
{
    public class SocialNetworkService<TLocalAccount, TRemoteAccount>
        :
        BaseService,
        IObjectRegistryClient,
        ISocialNetworkService<TLocalAccount>
        where TLocalAccount : BaseLocalAccount
        where TRemoteAccount : BaseRemoteAccount
    {
        [ObjectRegistryDependency]
        protected FacebookService _fbService;


        /// <summary>
        /// At most one provider per type. Entries are added by AddProvider and are not removed by
        /// ClearProviders or ClearProvidersExcept, which only call Forget.
        /// </summary>
        protected Dictionary<ProviderType, INetworkProvider> _networkProviders = new Dictionary<ProviderType, INetworkProvider>();

        public Dictionary<ProviderType, ISocialNetworkFriendProfile[]> FriendProfiles
        {
            // Builds a new map on each read, holding only authenticated providers that have
            // friends. Each list is copied into its own array, so callers cannot change a
            // provider's friend collection through it.
            get
            {
                Dictionary<ProviderType, ISocialNetworkFriendProfile[]> map = new Dictionary<ProviderType, ISocialNetworkFriendProfile[]>();

                foreach(var provider in _networkProviders.Values)
                {
                    if(provider.IsAuthenticated && provider.Friends != null)
                    {
                        List<ISocialNetworkFriendProfile> list = new List<ISocialNetworkFriendProfile>(provider.Friends);
                        map[provider.ProviderType] = list.ToArray();
                    }
                }

                return map;
            }
        }

        public bool HasProvider(ProviderType pt)
        {
            return _networkProviders.ContainsKey(pt);
        }

        /// <summary>
        /// Returns the existing provider if one is registered. Only RENREVEL gets the given uid,
        /// and only when it is first created.
        /// </summary>
        public INetworkProvider AddProvider(ProviderType providerType, string uid = null)
        {
            INetworkProvider provider = GetProvider(providerType);

            if (provider == null)
            {
                provider = ProviderFactory.CreateProvider(providerType);

                if (provider != null)
                {
                    // Only RENREVEL has its uid assigned here. PlayProvider's Uid setter throws
                    // NotSupportedException, so setting it for every type would break Google Play
                    // registration.
                    if (providerType == ProviderType.RENREVEL)
                    {
                        provider.Uid = uid;
                    }

                    _networkProviders[providerType] = provider;
                }
                else
                {
                    Logger.LogWarning("Could not create provider: " + providerType.ToString());
                }
            }

            return provider;
        }

        public INetworkProvider GetProvider(ProviderType pt)
        {
            return HasProvider(pt) ? _networkProviders[pt] : null;
        }

        public INetworkProvider[] GetConnectedProviders()
        {
            List<INetworkProvider> list = new List<INetworkProvider>(_networkProviders.Values);

            return list.FindAll(x => x.IsConnected).ToArray();
        }

        public INetworkProvider[] GetAuthenticatedProviders()
        {
            List<INetworkProvider> list = new List<INetworkProvider>(_networkProviders.Values);

            return list.FindAll(x => x.IsAuthenticated).ToArray();
        }

        public bool IsConnected(ProviderType pt)
        {
            return HasProvider(pt) ? GetProvider(pt).IsConnected : false;
        }

        public bool IsAuthenticated(ProviderType pt)
        {
            return HasProvider(pt) ? GetProvider(pt).IsAuthenticated : false;
        }

        public IAsyncOp ConnectProvider(ProviderType pt)
        {
            return this.AsyncOp(ConnectProviderCoroutine(pt));
        }

		/// <summary>
		/// Does nothing for unregistered or already connected providers. Login runs only when
		/// initialization leaves Uid null; a RENREVEL provider given a uid at registration
		/// therefore skips it.
		/// </summary>
		protected IEnumerator ConnectProviderCoroutine(ProviderType pt)
		{
			if(HasProvider(pt) && !IsConnected(pt))
			{
				INetworkProvider provider = GetProvider(pt);
					
				yield return this.WaitFor(provider.Initialize());
				
				if(provider.Uid == null)
				{
					yield return this.WaitFor(provider.Login());
				}
			}
		}


        public IAsyncOp RefreshConnections(ProviderEntry[] providerEntries)
        {
            return this.AsyncOp(RefreshConnectionsCoroutine(providerEntries));
        }

        /// <summary>
        /// Entries whose provider cannot be created are skipped. If none can be created, or the
        /// array is empty, nothing is connected or checked.
        /// </summary>
        protected IEnumerator RefreshConnectionsCoroutine(ProviderEntry[] providerEntries)
		{
			List<IEnumerator> ops = new List<IEnumerator>();

			foreach(var entry in providerEntries)
			{
				// Only RENREVEL takes its uid from the entry. For the others the uid must come
				// from their own login.
				var uid = (entry.Provider == ProviderType.RENREVEL) ? entry.Uid : null;
				var provider = AddProvider(entry.Provider, uid);

				if(provider != null)
				{
					ops.Add(ConnectProviderCoroutine(entry.Provider));
				}
			}

			if(ops.Count > 0)
            {
				// All connect coroutines run together, and the uid check below starts only after
				// every one of them has finished.
				yield return this.StartAndWaitForParallelExecution(ops);

				foreach(var entry in providerEntries)
				{
                    if(IsConnected(entry.Provider))
                    {
						var provider = GetProvider(entry.Provider);

                        // For example, an entry stored with uid "A" whose provider logs in as "B"
                        // is forgotten, while one that logs in as "A" is marked authenticated. A
                        // provider that fails to connect is left untouched.
                        if(provider.Uid == entry.Uid)
						{
							provider.IsAuthenticated = true;
						}
                        else
                        {
                            provider.Forget();
                        }
					}    				
				}
			}
        }

        public void ClearProvidersExcept(ProviderType exception)
        {
            List<INetworkProvider> list = new List<INetworkProvider>(_networkProviders.Values);

            // Every provider other than the given type is forgotten, but all of them stay
            // registered, so HasProvider still returns true for them.
            list.FindAll(x => x.ProviderType != exception).ForEach(x => x.Forget());
        }

        public void ClearProviders()
        {
            List<INetworkProvider> list = new List<INetworkProvider>(_networkProviders.Values);

            list.ForEach(x => x.Forget());
        }

        public IAsyncOp RefreshProfileData()
        {
            return this.AsyncOp(RefreshProfileDataCoroutine());
        }

        protected IEnumerator RefreshProfileDataCoroutine()
        {
            List<INetworkProvider> providerList = new List<INetworkProvider>(_networkProviders.Values);
            
            // Starts a profile request on every authenticated provider at once and finishes when
            // all of them have completed. With no authenticated providers the wait has nothing to
            // hold.
            IAsyncOp[] ops = providerList.FindAll(x => x.IsAuthenticated).ConvertAll(x => x.GetProfile()).ToArray();
            
            yield return this.WaitFor(ops);
        }
    }
}
