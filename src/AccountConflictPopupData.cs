/*
 * Holds the provider type that AccountConflictPopup names in its message, set through the
 * constructor.
 */
using OBDALIA.Renrevel.Account;

public class AccountConflictPopupData
{
    public AccountConflictPopupData(ProviderType providerType)
    {
        ProviderType = providerType;
    }

    public ProviderType ProviderType { get; protected set; }
}
