/// <summary>
/// Season modes by their display meaning.
/// </summary>
public static class SeasonMode
{
    public const Season.ModeType REGULAR_SEASON = Season.ModeType.REGULAR;
}
