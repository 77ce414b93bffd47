/*
 * Exposes the active season, its stats, matches and completion. It also offers asynchronous calls
 * to purchase, update a match, retire and claim rewards.
 */
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

public interface ISeasonsService : IObjectRegistryClient, IService
{
    int GetStatValue(string statId);
    bool IsComplete(string id);
    Season.Match[] GetMatches(string id);

    Season ActiveSeason { get; }
    IAsyncOp<PurchaseStatus> PurchaseSeason(string productId, string teamId);
    IAsyncOp<bool> UpdateMatch(Season.Match seasonMatch);
    IAsyncOp<bool> RetireSeason();
    IAsyncOp<Season.Rewards> RewardSeason();
}
