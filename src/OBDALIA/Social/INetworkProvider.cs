using OBDALIA.Renrevel.Account;

namespace OBDALIA.Social
{
    /// <summary>
    /// Interfaces implemented by any social network plugins, regardless of the
    /// underlying SDK and it's bindings
    /// </summary>
    public interface INetworkProvider : ISocialNetworkProfile, ISocialNetworkUserProfile
    {
        ProviderType ProviderType { get; }
        ProviderAuthData ProviderAuthData { get; }

        /// <summary>
        /// This redeclares Uid with a setter. It hides the get-only Uid inherited from
        /// ISocialNetworkProfile, so code typed as the base interface sees only the getter.
        /// </summary>
        string Uid { get; set; }
        string AuthToken { get; }
        string InternalUid { get; }

        ISocialNetworkFriendProfile[] Friends { get; }

        ProviderCall Initialize();
        ProviderCall Login();

        bool IsConnected { get; }
        bool IsAuthenticating { get; }
        /// <summary>
        /// Unlike the other status flags, IsAuthenticated can be set from outside.
        /// </summary>
        bool IsAuthenticated { get; set; }

        void Forget();

        ProfileCall GetProfile();

        void ReportProgress(string achId, float progressPct, bool unlocked);
        void ShowAchievements();
    }
}
