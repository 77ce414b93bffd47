/*
 * Abstract base holding a network user's uid and display name, set by the constructor and readable
 * publicly. The parameterless constructor leaves both null; SocialNetworkUserProfile's
 * parameterless constructor chains to it.
 */
using OBDALIA.Renrevel;
using UnityEngine;

namespace OBDALIA.Renrevel.Account
{
    // Info representing a user profile on a given social network
    public abstract class SocialNetworkProfile : ISocialNetworkProfile
    {
        public SocialNetworkProfile()
            : base()
        {
        }

        public SocialNetworkProfile(string uid, string name)
        {
            this.Uid = uid;
            this.Name = name;
        }

        public string Uid
        {
            get;
            protected set;
        }

        public string Name
        {
            get;
            protected set;
        }
    }
}
