/// <summary>
/// Holds achievement identifier strings as public const fields, one per achievement name, so other
/// code can refer to an achievement by constant instead of by literal. Being const, each value is
/// copied into every calling assembly at compile time, so an edited value reaches callers only
/// after they are rebuilt. Every value differs from every other, so a lookup by value matches
/// exactly one constant.
/// </summary>
public static class GooglePlayAndroidConstants
{
    /// <summary>
    /// Members follow no alphabetical or numeric order, so find a constant by its name, and keep
    /// any new value distinct from all existing ones.
    /// </summary>
    public const string achievement_legendary_coaching = "CgkIvt6y6bkcEAIQHA";
    public const string achievement_perimeter_powerhouse = "CgkIvt6y6bkcEAIQHw";
    public const string achievement_10win_veteran = "CgkIvt6y6bkcEAIQFA";
    public const string achievement_scoring_sensation = "CgkIvt6y6bkcEAIQGQ";
    public const string achievement_not_in_my_house = "CgkIvt6y6bkcEAIQIA";
    public const string achievement_master_strategist = "CgkIvt6y6bkcEAIQGw";
    public const string achievement_defensive_stopper = "CgkIvt6y6bkcEAIQIQ";
    public const string achievement_outside_threat = "CgkIvt6y6bkcEAIQHQ";
    /// <summary>
    /// The achievement_unattainable members keep their numeric suffixes as they stand; a suffix is
    /// part of the field name only and has no effect on the value.
    /// </summary>
    public const string achievement_unattainable = "CgkIvt6y6bkcEAIQAw";
    public const string achievement_tactical_edge = "CgkIvt6y6bkcEAIQGg";
    public const string achievement_unattainable_17 = "CgkIvt6y6bkcEAIQBg";
    public const string achievement_play_50_ranked_games = "CgkIvt6y6bkcEAIQFg";
    public const string achievement_play_5_ranked_games = "CgkIvt6y6bkcEAIQFQ";
    public const string achievement_unattainable_11 = "CgkIvt6y6bkcEAIQDw";
    public const string achievement_unattainable_12 = "CgkIvt6y6bkcEAIQEA";
    public const string achievement_unattainable_14 = "CgkIvt6y6bkcEAIQEg";
    public const string achievement_unattainable_16 = "CgkIvt6y6bkcEAIQBQ";
    public const string achievement_first_win = "CgkIvt6y6bkcEAIQAQ";
    public const string achievement_100win_pro = "CgkIvt6y6bkcEAIQEw";
    public const string achievement_defensive_dynamo = "CgkIvt6y6bkcEAIQIg";
    public const string achievement_unattainable_10 = "CgkIvt6y6bkcEAIQDg";
    public const string achievement_play_25_ranked_games = "CgkIvt6y6bkcEAIQFw";
    public const string achievement_scoring_threat = "CgkIvt6y6bkcEAIQGA";
    public const string achievement_unattainable_13 = "CgkIvt6y6bkcEAIQEQ";
    public const string achievement_scoring_legend = "CgkIvt6y6bkcEAIQCQ";
    public const string achievement_unattainable_15 = "CgkIvt6y6bkcEAIQBA";
    public const string achievement_unattainable_2 = "CgkIvt6y6bkcEAIQAg";
    public const string achievement_unattainable_3 = "CgkIvt6y6bkcEAIQBw";
    public const string achievement_unattainable_4 = "CgkIvt6y6bkcEAIQCA";
    public const string achievement_unattainable_6 = "CgkIvt6y6bkcEAIQCg";
    public const string achievement_unattainable_7 = "CgkIvt6y6bkcEAIQCw";
    public const string achievement_unattainable_8 = "CgkIvt6y6bkcEAIQDA";
    public const string achievement_unattainable_9 = "CgkIvt6y6bkcEAIQDQ";
    public const string achievement_sharpshooter = "CgkIvt6y6bkcEAIQHg";
}
