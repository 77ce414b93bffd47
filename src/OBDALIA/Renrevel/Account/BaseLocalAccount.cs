/*
 * Extends the remote account shape with account data, auth token, device ids, currencies, purchase
 * counts and linked provider entries. Provider entries travel as a JSON array under "providers"
 * but are kept in a dictionary keyed by provider type, so lookups go by type and at most one entry
 * per type survives. Purchase counts arrive under "purchase_limits".
 */
using JsonFx.Json;
using System.Collections.Generic;
using System.Linq;
using OBDALIA.Renrevel.Account;

namespace OBDALIA.Renrevel.Account
{
    /// <summary>
    /// Abstract base class representing a game user's local account object.
    /// This includes authentication and authorization details.
    /// </summary>
    public abstract class BaseLocalAccount : BaseRemoteAccount
    {
        /// <summary>
        /// Can stay null when the payload omits it; GetProductPurchaseCount guards against that.
        /// </summary>
        [JsonName("purchase_limits", JsonNameAttribute.ReadWriteMode.ReadWrite)]
        protected Dictionary<string, int> _productPurchaseCounts;

        /// <summary>
        /// Initialized here so HasProvider and GetProvider work even if the provider list was never
        /// set. The serializer skips this field and reads and writes ProviderEntries instead.
        /// </summary>
        [JsonIgnore]
        protected Dictionary<ProviderType, ProviderEntry> _providerMap = new Dictionary<ProviderType, ProviderEntry>();

        public BaseLocalAccount()
            : base()
        {
        }

        public AccountData Data
        {
            get;
            protected set;
        }

        public string AuthToken
        {
            get;
            protected set;
        }

        public Dictionary<DeviceIdType, List<string>> DeviceIds
        {
            get;
            protected set;
        }

        public CurrencyValues Currencies
        {
            get;
            protected set;
        }

        [JsonIgnore]
        public int GetProductPurchaseCount(string productId)
        {
            // A null map and a missing key both give 0, so an unknown product can't be told apart
            // from one bought zero times.
            if (_productPurchaseCounts == null || !_productPurchaseCounts.ContainsKey(productId))
            {
                return 0;
            }

            return _productPurchaseCounts[productId];
        }

        [JsonIgnore]
        public bool HasPurchasedProduct(string productId)
        {
            // A count of 0 or below means not purchased.
            return GetProductPurchaseCount(productId) > 0;
        }

        [JsonName("providers", JsonNameAttribute.ReadWriteMode.ReadWrite)]
        public ProviderEntry[] ProviderEntries
        {
            get
            {
                // Returns a new array on each read, in dictionary enumeration order, so changing
                // that array leaves the map untouched.
                var list = new List<ProviderEntry>(_providerMap.Values);
                return list.ToArray();
            }
            protected set
            {
                // Replaces rather than merges. The old map is dropped, and null leaves the new map
                // empty. Entries sharing a Provider keep the last one, so [A(type X), B(type X)]
                // stores only B.
                _providerMap = new Dictionary<ProviderType, ProviderEntry>();
                if (value != null)
                {
                    foreach (ProviderEntry providerEtry in value)
                    {
                        _providerMap[providerEtry.Provider] = providerEtry;
                    }
                }
            }
        }

        public bool HasProvider(ProviderType provider)
        {
            return _providerMap.ContainsKey(provider);
        }

        public ProviderEntry GetProvider(ProviderType t)
        {
            // Returns null rather than throwing when the type isn't linked.
            if (!_providerMap.ContainsKey(t))
            {
                return null;
            }
            return _providerMap[t];
        }
    }
}
