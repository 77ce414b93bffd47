/// <summary>
/// Two defensive choices; ManToMan is zero and therefore the default value.
/// </summary>
public enum DefensiveStrategy
{
    ManToMan,
    Zone
}
