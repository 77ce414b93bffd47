/*
 * Generic over the server message and challenge types; exposes current challenges, an award event,
 * and pending rewards mapped from each challenge to its server messages.
 */
using System.Collections.Generic;
using OBDALIA.NBAEngine.Models;
using OBDALIA.Renrevel;
using OBDALIA.ObjectRegistry;

/// <summary>
/// Interface for accessing Daily Challenges.
/// </summary>
public interface IDailyChallengeService<TServerMessage, TDailyChallenge> : IObjectRegistryClient, IService 
    where TServerMessage : ServerMessage
    where TDailyChallenge : DailyChallenge
{
    event System.Action<TDailyChallenge> DailyChallengeAwarded;
    TDailyChallenge[] CurrentChallenges { get; }
    Dictionary<TDailyChallenge, TServerMessage[]> PendingRewards { get; }
}
