/*
 * Game types and statuses; CASUAL is an alias sharing SCRIMMAGE's value.
 */
namespace OBDALIA.Renrevel.Multiplayer
{
    public enum GameType
    {
        SCRIMMAGE,
        RANKED,
        ARENA,
        CASUAL = SCRIMMAGE
    }

    public enum GameStatus
    {
        CREATED,
        PLAYING,
        COMPLETED
    }
}
