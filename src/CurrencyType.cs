/// <summary>
/// Two currency kinds; COMMON is zero, so it is the default value.
/// </summary>
public enum CurrencyType
{
    COMMON,
    IAP
}
