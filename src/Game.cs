/*
 * Binds the generic game base to this game's state and action types.
 */
using OBDALIA.Renrevel.Multiplayer;
using OBDALIA.NBAEngine.Events;
using OBDALIA.NBAEngine.Runtime;

public class Game : BaseGame<Game, GameState, NBAPlayerAction>
{
    public Game()
    {
    }
}
