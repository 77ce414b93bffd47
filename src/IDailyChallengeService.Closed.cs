/// <summary>
/// Closes the generic daily-challenge interface over ServerMessage and DailyChallenge types.
/// </summary>
public interface IDailyChallengeService : IDailyChallengeService<ServerMessage, DailyChallenge>
{
}
