using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.ObjectRegistry;
using OBDALIA.Pubsub;

/// <summary>
/// A service which manages matches between players
/// </summary>
public class MatchService : MatchService<Match, MatchAccountData, Game, GameState, NBAPlayerAction, Account, Peer>, IObjectRegistryClient, IService, IMatchService, OBDALIA.Renrevel.Multiplayer.IMatchService<Match, MatchAccountData>
{
    public MatchService()
    {
    }
}
