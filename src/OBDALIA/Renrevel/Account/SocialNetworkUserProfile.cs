/*
 * A user's profile on a social network, adding email and picture URL to the uid and name. It is
 * the Data type carried by ProviderUserData, so it travels with auth data and provider entries.
 */
using JsonFx.Json;
using OBDALIA.Renrevel;
using UnityEngine;

namespace OBDALIA.Renrevel.Account
{
    /// <summary>
    /// User profile on a given social network.
    /// </summary>
    public class SocialNetworkUserProfile : SocialNetworkProfile, ISocialNetworkProfile, ISocialNetworkUserProfile
    {
        public SocialNetworkUserProfile()
            : base()
        {
        }

        public SocialNetworkUserProfile(string uid, string name, string email, string imageUrl)
            : base(uid, name)
        {
            this.Email = email;
            this.ImageUrl = imageUrl;
        }

        public string Email
        {
            get;
            protected set;
        }

        /// <summary>
        /// Serialized under the JSON name "picture" instead of the property name.
        /// </summary>
        [JsonName("picture", JsonNameAttribute.ReadWriteMode.ReadWrite)]
        public string ImageUrl
        {
            get;
            protected set;
        }
    }
}
