/*
 * Exposes the active league challenge, its reward messages, and an asynchronous call to retire it.
 */
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

public interface ILeagueChallengeService : IObjectRegistryClient, IService
{
	LeagueChallenge ActiveChallenge { get; }
	IAsyncOp<bool> RetireChallenge();
    ServerMessage ActiveChallengeRewardMessage { get; }

    ServerMessage[] AllChallengeRewardMessages { get; }
}
