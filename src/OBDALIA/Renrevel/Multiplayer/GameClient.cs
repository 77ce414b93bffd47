/*
 * Reads and updates multiplayer games over the "games" endpoints. Whole games come back typed as
 * TGame. Their actions and deltas can also be fetched from a start index through GetGameProperty.
 * UpdateGame sends GameOperation entries as a PATCH. Each request hands a protected virtual hook
 * to the connection, and GetGame and GetGameData share OnGetGame, so an override of it sees both.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

namespace OBDALIA.Renrevel.Multiplayer
{
    public class GameClient<TServerMessage, TGame, TData, TAction> : BaseClient<TServerMessage>, IGameClient<TGame, TData, TAction>
		where TServerMessage : class
		where TGame : BaseGame<TGame, TData, TAction>
		where TData : new()
		where TAction : new()
	{
		public GameClient()
		{
            
		}

        public IAsyncAPICall<GetGamesResponse<TGame, TData, TAction>> GetGames(Dictionary<string, string> searchParameters, Action<GetGamesResponse<TGame, TData, TAction>> callback, Action<APIError> errorCallback)
		{
            // searchParameters are passed straight through as the request's query parameters.
            return _connection.GetObject<GetGamesResponse<TGame, TData, TAction>>("games", searchParameters, callback, errorCallback, OnGetGames);
		}

        public IAsyncAPICall<GetGameResponse<TGame, TData, TAction>> GetGame(string id, Action<GetGameResponse<TGame, TData, TAction>> callback, Action<APIError> errorCallback)
		{
            return _connection.GetObject<GetGameResponse<TGame, TData, TAction>>("games/" + id, callback, errorCallback, OnGetGame);
		}

        public IAsyncAPICall<GetGameResponse<TGame, TData, TAction>> UpdateGame(string id, GameOperation[] ops, Action<GetGameResponse<TGame, TData, TAction>> callback, Action<APIError> errorCallback)
		{
            // ops are sent as the PATCH body in array order. Each GameOperation subclass fixes the
            // op and path it carries.
            return _connection.UploadObject<GetGameResponse<TGame, TData, TAction>>("games/" + id, "PATCH", ops, callback, errorCallback, OnUpdateGame);
		}

        public IAsyncAPICall<GetGameResponse<TGame, TData, TAction>> GetGameData(string id, Action<GetGameResponse<TGame, TData, TAction>> callback, Action<APIError> errorCallback)
        {
            string action = string.Format("games/{0}", id);
            // Uses the same path as GetGame but asks the server to leave out actions and deltas,
            // which GetGameActions and GetGameDeltas fetch separately from an index.
            var queryParameters = new Dictionary<string, string> {
                {"exclude_fields", "actions,deltas"}
            };
            return _connection.GetObject<GetGameResponse<TGame, TData, TAction>>(action, queryParameters, callback, errorCallback, OnGetGame);
        }

        protected IAsyncAPICall<TResponse> GetGameProperty<TResponse>(string id, string property, int index, Action<TResponse> callback, Action<APIError> errorCallback, Action<TResponse> internalCallback)
            where TResponse : class, new()
        {
            // For id "g1", property "deltas" and index 10, this requests "games/g1/deltas" with
            // start_idx=10.
            string action = string.Format("games/{0}/{1}", id, property);
            var queryParameters = new Dictionary<string, string> {
                {"start_idx", index.ToString()}
            };
            return _connection.GetObject<TResponse>(action, queryParameters, callback, errorCallback, internalCallback);
        }

        public IAsyncAPICall<GetGameDeltasResponse> GetGameDeltas(string id, int index, Action<GetGameDeltasResponse> callback, Action<APIError> errorCallback)
        {
            // Actions and deltas are fetched the same way and differ only in property name,
            // response type and hook.
            return GetGameProperty(id, "deltas", index, callback, errorCallback, OnGetGameDeltas);
        }

        public IAsyncAPICall<GetGameActionsResponse> GetGameActions(string id, int index, Action<GetGameActionsResponse> callback, Action<APIError> errorCallback)
        {
            return GetGameProperty(id, "actions", index, callback, errorCallback, OnGetGameActions);
        }

        protected virtual void OnGetGame(GetGameResponse<TGame, TData, TAction> response) {}

        protected virtual void OnGetGames(GetGamesResponse<TGame, TData, TAction> response) { }

        protected virtual void OnUpdateGame(GetGameResponse<TGame, TData, TAction> response) { }

        protected virtual void OnGetGameActions(GetGameActionsResponse response) { }

        protected virtual void OnGetGameDeltas(GetGameDeltasResponse response) { }
	}
}
