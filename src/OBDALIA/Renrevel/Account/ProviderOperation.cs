/*
 * Account provider changes, each an op name plus a path built from the provider: a slash and the
 * enum name lowercased. The add form carries the full auth data as its value and reads the
 * provider from it. The remove form carries only op and path.
 */
namespace OBDALIA.Renrevel.Account
{
    /// <summary>
    /// One JSON-patch style change to an account's providers, e.g. {"op":"remove","path":"/facebook"}.
    /// </summary>
    public abstract class ProviderOperation
    {
        protected ProviderOperation(string op, ProviderType provider)
        {
            Op = op;
            Path = "/" + provider.ToString().ToLower();
        }

        public string Op { get; private set; }
        public string Path { get; private set; }
    }

    public class AddProviderOperation : ProviderOperation
    {
        public AddProviderOperation(ProviderAuthData data) : base("add", data.Provider)
        {
            Value = data;
        }

        public ProviderAuthData Value { get; private set; }
    }

    public class RemoveProviderOperation : ProviderOperation
    {
        public RemoveProviderOperation(ProviderType provider) : base("remove", provider)
        {
        }
    }
}
