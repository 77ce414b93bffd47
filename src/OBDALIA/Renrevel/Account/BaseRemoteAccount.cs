using JsonFx.Json;

namespace OBDALIA.Renrevel.Account
{
    /// <summary>
    /// Abstract base class representing a game user's remote account.
    /// </summary>
    public abstract class BaseRemoteAccount : BaseAccount
    {
        /// <summary>
        /// Marker layer that separates other players' accounts from the signed-in one.
        /// </summary>
        public BaseRemoteAccount()
            : base()
        {
        }
    }
}
