/*
 * Game API client. TGame is constrained to BaseGame over itself, and TData and TAction must have
 * parameterless constructors. Each call takes success and error callbacks and returns an
 * IAsyncAPICall. GetGame, UpdateGame and GetGameData answer with the same GetGameResponse type.
 * Deltas and actions are fetched with an integer index alongside the game id and use their own
 * response types.
 */
using System;
using System.Collections.Generic;

namespace OBDALIA.Renrevel.Multiplayer
{
    // Interface methods that query the Renrevel Game API
    public interface IGameClient<TGame, TData, TAction>
        where TGame : BaseGame<TGame, TData, TAction>
        where TData : new()
        where TAction : new()
    {
        /// <summary>
        /// Search criteria are passed as a string-to-string dictionary.
        /// </summary>
        IAsyncAPICall<GetGamesResponse<TGame, TData, TAction>> GetGames(Dictionary<string, string> searchParameters, 
                                                                        Action<GetGamesResponse<TGame, TData, TAction>> callback, 
                                                                        Action<APIError> errorCallback);

        IAsyncAPICall<GetGameResponse<TGame, TData, TAction>> GetGame(string id, 
                                                                      Action<GetGameResponse<TGame, TData, TAction>> callback,
                                                                      Action<APIError> errorCallback);

        /// <summary>
        /// Changes are sent as an array of GameOperation values, so several can go in one request.
        /// </summary>
        IAsyncAPICall<GetGameResponse<TGame, TData, TAction>> UpdateGame(string id, GameOperation[] ops, 
                                                                      Action<GetGameResponse<TGame, TData, TAction>> callback,
                                                                      Action<APIError> errorCallback);

        IAsyncAPICall<GetGameResponse<TGame, TData, TAction>> GetGameData(string id, 
                                                                      Action<GetGameResponse<TGame, TData, TAction>> callback,
                                                                      Action<APIError> errorCallback);

        /// <summary>
        /// Takes an int index alongside the id and answers with a response type that carries none
        /// of the game generics.
        /// </summary>
        IAsyncAPICall<GetGameDeltasResponse> GetGameDeltas(string id, int index,
                                                                         Action<GetGameDeltasResponse> callback,
                                                                         Action<APIError> errorCallback);

        /// <summary>
        /// Same shape as GetGameDeltas, but for actions.
        /// </summary>
        IAsyncAPICall<GetGameActionsResponse> GetGameActions(string id, int index,
                                                                         Action<GetGameActionsResponse> callback,
                                                                         Action<APIError> errorCallback);
    }
}
