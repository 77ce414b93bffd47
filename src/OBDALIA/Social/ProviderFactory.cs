/*
 * Maps a provider type to a new provider instance, creating a fresh object on every call.
 */
using UnityEngine;
using OBDALIA.Renrevel.Account;

namespace OBDALIA.Social
{
    public class ProviderFactory
    {
        public static INetworkProvider CreateProvider(ProviderType type)
        {
            switch(type)
            {
                case ProviderType.RENREVEL:
                    // A RenrevelProvider instance is created for this type.
                    return new RenrevelProvider();
                    
                case ProviderType.FACEBOOK:
                    return new FacebookProvider();
                    
                case ProviderType.GOOGLEPLAY:
                    return new PlayProvider();
                    
                // Any other type is logged as an error and yields null, which AddProvider in
                // SocialNetworkService reports as a warning without registering anything.
                default:
                    Utils.Logger.LogError("Invalid provider type " + type);
                    return null;
            }
        }
    }
}
