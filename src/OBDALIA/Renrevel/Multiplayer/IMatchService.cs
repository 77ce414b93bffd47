/*
 * Match service layer, also a registry client and status-reporting service. Unlike the client, it
 * takes account data typed as TMatchAccountData. Incoming challenges arrive through
 * ChallengeReceived and can be accepted with account data or declined.
 */
using System;
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

namespace OBDALIA.Renrevel.Multiplayer
{
    public interface IMatchService<TMatch, TMatchAccountData> : IObjectRegistryClient, IService
        where TMatch : BaseMatch<TMatchAccountData>
    {
        event Action<Challenge> ChallengeReceived;

        IAsyncOp<TMatch> FindNewMatch(GameType gameType, TMatchAccountData matchAccountData);
        IAsyncOp<TMatch> GetMatch(string id);
        IAsyncOp<TMatch> SendChallenge(GameType gameType, String accountId, TMatchAccountData matchAccountData);
        IAsyncOp<TMatch> AcceptChallenge(Challenge challenge, TMatchAccountData matchAccountData);
        IAsyncOp<bool> DeclineChallenge(Challenge challenge);
        /// <summary>
        /// Returns the non-generic IAsyncOp, so completion carries no value.
        /// </summary>
        IAsyncOp CancelWaitingMatches();
        /// <summary>
        /// Takes the match object itself, with winner and goal ids.
        /// </summary>
        IAsyncOp<TMatch> ResolveMatch(TMatch match, string winnerId, string goalId);
    }
}
