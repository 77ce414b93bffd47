/*
 * Closes the generic game service interface over the engine's Game, GameState and NBAPlayerAction.
 */
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Runtime;
using OBDALIA.Renrevel.Multiplayer;

public interface IGameService : IGameService<Game, GameState, NBAPlayerAction>
{
}
