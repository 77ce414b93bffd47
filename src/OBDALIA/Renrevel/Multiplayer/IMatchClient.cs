/*
 * Matchmaking API client. Each call takes success and error callbacks and returns a
 * GetMatchResponse handle. Account data is typed as object here, not TAccountData. FindMatch and
 * CreateMatch start from a game type, CreateMatch adding an opponent id. The other calls address
 * an existing match by id.
 */
using System;

namespace OBDALIA.Renrevel.Multiplayer
{
    // Interface methods that query the matchmaking API
    public interface IMatchClient<TMatch, TAccountData> where TMatch : BaseMatch<TAccountData>
    {
        IAsyncAPICall<GetMatchResponse<TMatch, TAccountData>> FindMatch(GameType gameType, object accountData, Action<GetMatchResponse<TMatch, TAccountData>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<GetMatchResponse<TMatch, TAccountData>> CreateMatch(GameType gameType, object accountData, string opponentId, Action<GetMatchResponse<TMatch, TAccountData>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<GetMatchResponse<TMatch, TAccountData>> GetMatch(string id, Action<GetMatchResponse<TMatch, TAccountData>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<GetMatchResponse<TMatch, TAccountData>> AcceptMatch(string id, object accountData, Action<GetMatchResponse<TMatch, TAccountData>> callback, Action<APIError> errorCallback);
        /// <summary>
        /// Records the winner's id together with a goal id for the match.
        /// </summary>
        IAsyncAPICall<GetMatchResponse<TMatch, TAccountData>> UpdateWinner(string id, string winnerId, string goalId, Action<GetMatchResponse<TMatch, TAccountData>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<GetMatchResponse<TMatch, TAccountData>> ForceAIMatch(string id, Action<GetMatchResponse<TMatch, TAccountData>> callback, Action<APIError> errorCallback);
    }
}
