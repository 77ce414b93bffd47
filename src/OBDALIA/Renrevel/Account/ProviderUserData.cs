/*
 * Abstract shape shared by provider data sent to and received from the server: the provider type,
 * the uid and the user's profile on that network.
 */
using JsonFx.Json;

namespace OBDALIA.Renrevel.Account
{
    public abstract class ProviderUserData
    {
        /// <summary>
        /// Leaves all three properties unset. ProviderEntry chains to this constructor, while
        /// ProviderAuthData uses the one that fills them.
        /// </summary>
        public ProviderUserData()
        {
        }

        public ProviderUserData(ProviderType provider, string uid, SocialNetworkUserProfile data)
        {
            this.Provider = provider;
            this.Uid = uid;
            this.Data = data;
        }

        public ProviderType Provider
        {
            get;
            protected set;
        }

        public string Uid
        {
            get;
            protected set;
        }

        public SocialNetworkUserProfile Data
        {
            get;
            protected set;
        }
    }
}
