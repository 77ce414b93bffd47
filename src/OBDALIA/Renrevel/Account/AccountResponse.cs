/*
 * Backend response shapes: one account, or arrays of friend accounts keyed by provider type, each
 * with a private setter.
 */
using System.Collections.Generic;

namespace OBDALIA.Renrevel.Account
{
    public class AccountResponse<TAccount> where TAccount : BaseAccount
    {
        public TAccount Account { get; private set; }
    }

    public class FriendsResponse<TAccount> where TAccount : BaseAccount
    {
        public Dictionary<ProviderType, TAccount[]> Friends { get; private set; }
    }
}
