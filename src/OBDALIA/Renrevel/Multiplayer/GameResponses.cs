/*
 * Response shapes for the game endpoints. GetGame and GetGameData fill Game, GetGames fills Games,
 * and the indexed property calls fill Actions or Deltas as plain strings.
 */
using OBDALIA.Renrevel.Multiplayer;
using SimpleJSON;

namespace OBDALIA.Renrevel.Multiplayer
{
    /// <summary>
    /// The type constraints match those on GameClient so that its methods can name this type.
    /// </summary>
    public class GetGamesResponse<TGame, TData, TAction>
        where TGame : BaseGame<TGame, TData, TAction>
        where TData : new()
        where TAction : new()
	{
        public GetGamesResponse() { }

        public TGame[] Games { get; protected set; }
	}

    public class GetGameResponse<TGame, TData, TAction>
        where TGame : BaseGame<TGame, TData, TAction>
        where TData : new()
        where TAction : new()
    {
        public GetGameResponse() { }

        public TGame Game { get; protected set; }
    }

    public class GetGameActionsResponse
    {
        public GetGameActionsResponse() { }

        public string[] Actions { get; protected set; }
    }

    public class GetGameDeltasResponse
    {
        public GetGameDeltasResponse() { }

        public string[] Deltas { get; protected set; }
    }
}
