using JsonFx.Json;

namespace OBDALIA.Renrevel.Account
{
    /// <summary>
    /// Used when sending auth info to the server.
    /// </summary>
    public class ProviderAuthData : ProviderUserData
    {
        /// <summary>
        /// Adds the provider's token to the uid and profile so the server can check the sign-in.
        /// </summary>
        public ProviderAuthData(ProviderType provider, string uid, string authToken, SocialNetworkUserProfile data) : base(provider, uid, data)
        {
            this.AuthToken = authToken;
        }

        public string AuthToken
        {
            get;
            protected set;
        }
    }
}
