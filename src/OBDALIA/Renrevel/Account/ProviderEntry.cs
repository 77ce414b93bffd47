/*
 * A provider link as returned by the server. It adds an id and timestamps to the provider, uid and
 * profile data it inherits.
 */
using JsonFx.Json;
using System;

namespace OBDALIA.Renrevel.Account
{
    /// <summary>
    /// Used when receiving auth info from the server.
    /// </summary>
    public class ProviderEntry : ProviderUserData, IEquatable<ProviderEntry>
    {
        public ProviderEntry() : base()
        {
        }

        public string Id
        {
            get;
            protected set;
        }

        public DateTime CreatedAt
        {
            get;
            protected set;
        }

        public DateTime UpdatedAt
        {
            get;
            protected set;
        }

        /// <summary>
        /// Compares only Id. Two entries with the same Id but different providers are equal, two
        /// with null Ids are equal, and a null argument throws NullReferenceException.
        /// </summary>
        public bool Equals(ProviderEntry other)
        {
            return this.Id == other.Id;
        }
    }
}
