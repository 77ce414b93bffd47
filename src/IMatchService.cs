/*
 * Closes the generic match service interface over Match and MatchAccountData types.
 */
using OBDALIA.Renrevel.Multiplayer;

public interface IMatchService : IMatchService<Match, MatchAccountData>
{
}
