using OBDALIA.ObjectRegistry;
using OBDALIA.NBAEngine.Models;

public interface IStaticDataService : IObjectRegistryClient, IService
{
    GameSettings GameSettings { get; }

    Team FindTeam(string teamAbbreviation);
    /// <summary>
    /// teamId defaults to null here and in the overload below, which also takes specific player
    /// ids.
    /// </summary>
    void PopulateAIPlayer(GamePlayer gamePlayer, int difficulty, string teamId = null);
    void PopulateAIPlayer(GamePlayer gamePlayer, int difficulty, string[] playerIds, string teamId = null);

    /// <summary>
    /// Refreshes the contents of this StaticDataService, but ONLY if we
    /// haven't already done so.
    /// </summary>
    void ConditionallyRefresh();
}
