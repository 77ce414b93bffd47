using System;
using System.Collections.Generic;
using OBDALIA.Renrevel.Account;

namespace OBDALIA.Renrevel.Multiplayer
{
    /// <summary>
    /// Generic client for the match endpoints; each request goes through the shared connection and,
    /// on success, also runs one of the overridable hooks at the bottom so subclasses can react
    /// before or alongside the caller's callback.
    /// </summary>
    public class MatchClient<TServerMessage, TMatch, TAccountData> : BaseClient<TServerMessage>, IMatchClient<TMatch, TAccountData> 
        where TServerMessage : class
        where TMatch : BaseMatch<TAccountData>
    {
        public MatchClient() 
        {
 
        }

        /// <summary>
        /// Request for a match to be created from matchmaking.
        /// Newly created matches are placed into 'PENDING status.  Use the 'AcceptMatch' method when ready.
        /// There may be a cost to creating a match, so check your transaction history and account 
        /// balances to be sure.
        /// </summary>
        public IAsyncAPICall<GetMatchResponse<TMatch, TAccountData>> FindMatch(GameType gameType, object accountData, Action<GetMatchResponse<TMatch, TAccountData>> callback, Action<APIError> errorCallback) 
        {
          
            // Matchmaking request: only the game type and this account's data are sent, and the
            // server picks the opponent.
            Dictionary<string, object> actionData = new Dictionary<string, object>()
            {{"game_type", gameType}, {"data", accountData}};
            return _connection.UploadObject("matches", "POST", actionData, callback, errorCallback, OnFindMatch);
        }

        /// <summary>
        /// Creates a match against the opponent.  This request will produce an error if the opponent
        /// doesn't exist or does not have an active account.
        /// Newly created matches are placed into 'PENDING status.  Use the 'AcceptMatch' method when ready.
        /// There may be a cost to creating a match, so check your transaction history and account 
        /// balances to be sure.
        /// </summary>
        public IAsyncAPICall<GetMatchResponse<TMatch, TAccountData>> CreateMatch(GameType gameType, object accountData, string opponentId, Action<GetMatchResponse<TMatch, TAccountData>> callback, Action<APIError> errorCallback) 
        {
            // Same endpoint and verb as FindMatch; the extra "opponent_id" key is what turns
            // matchmaking into a direct challenge.
            Dictionary<string, object> actionData = new Dictionary<string, object>()
            {{"game_type", gameType}, {"data", accountData}, {"opponent_id", opponentId} };
            // Shares the OnFindMatch hook with FindMatch, so an override sees both matchmade and
            // direct matches.
            return _connection.UploadObject("matches", "POST", actionData, callback, errorCallback, OnFindMatch);
        }
        
        /// <summary>
        /// Returns the match. This is useful for retrieving all match data as it can be ommitted
        /// from game client messages to save network traffic.
        /// </summary>
        public IAsyncAPICall<GetMatchResponse<TMatch, TAccountData>> GetMatch(string id, Action<GetMatchResponse<TMatch, TAccountData>> callback, Action<APIError> errorCallback) 
        {
            return _connection.GetObject<GetMatchResponse<TMatch, TAccountData>>("matches/" + id, callback, errorCallback, OnGetMatch);
        }

        /// <summary>
        /// Updates all or part of the match using delta encoding.  Please see the Renrevel documentation
        /// for more information on the various parameters of this call and examples of how to encode
        /// a bulk update of either a match or a series of matches.
        /// </summary>
        protected IAsyncAPICall<GetMatchResponse<TMatch, TAccountData>> UpdateMatch(string id, ServerDataOperation[] ops, Action<GetMatchResponse<TMatch, TAccountData>> callback, Action<APIError> errorCallback) 
        {
            // Sends the operation array as the PATCH body; every public update method below builds
            // its ops and funnels through here so they all trigger OnUpdateMatch.
            return _connection.UploadObject("matches/" + id, "PATCH", ops, callback, errorCallback, OnUpdateMatch);
        }

        
        /// <summary>
        /// If there's a delay or immediately after creating a match, call this to have the AI
        /// start playing the match against the user.
        /// </summary>
        public IAsyncAPICall<GetMatchResponse<TMatch, TAccountData>> ForceAIMatch(string id, Action<GetMatchResponse<TMatch, TAccountData>> callback, Action<APIError> errorCallback) 
        {
            ServerDataOperation[] ops = new ServerDataOperation[1];   
            // The AUTOMATCH operation carries "AI" as both its path and its value rather than a
            // slash path like the REPLACE operations.
            ops[0] = new ServerDataOperation(OperationType.AUTOMATCH, "AI", "AI");
            return UpdateMatch(id, ops, callback, errorCallback);
        }

        /// <summary>
        /// Join a match specified by its id.  Some game types allow this if they make data available
        /// during matchmaking, some don't.
        /// </summary>
        public IAsyncAPICall<GetMatchResponse<TMatch, TAccountData>> AcceptMatch(string id, object accountData, Action<GetMatchResponse<TMatch, TAccountData>> callback, Action<APIError> errorCallback) 
        {
            ServerDataOperation[] ops = new ServerDataOperation[1];   
            // Writes the joining player's data into the second account slot, so this is meant for
            // the player who did not create the match.
            ops[0] = new ServerDataOperation(OperationType.REPLACE, "/account_2_data", accountData);
            return UpdateMatch(id, ops, callback, errorCallback);
        }

        /// <summary>
        /// Inform the Renrevel server that this match is now under the control of the winner.  If match has
        /// an associate goal, it is accomplished and the concurrent rewards are provided to the user.
        /// </summary>
        public IAsyncAPICall<GetMatchResponse<TMatch, TAccountData>> UpdateWinner(string id, string winnerId, string goalId, Action<GetMatchResponse<TMatch, TAccountData>> callback, Action<APIError> errorCallback) 
        {
            // Order matters here: the winner is replaced before the AWARD op so the goal is
            // settled against the stored winner. The AWARD op uses an empty path and carries only
            // the goal id.
            ServerDataOperation[] ops = new ServerDataOperation[2];   
            ops[0] = new ServerDataOperation(OperationType.REPLACE, "/winner_id", winnerId);
            ops[1] = new ServerDataOperation(OperationType.AWARD, string.Empty, goalId);
            return UpdateMatch(id, ops, callback, errorCallback);
        }



        /// <summary>
        /// Empty hooks; override to observe successful responses. They run for every caller of the
        /// matching request.
        /// </summary>
        protected virtual void OnFindMatch(GetMatchResponse<TMatch, TAccountData> response) {}
        protected virtual void OnGetMatch(GetMatchResponse<TMatch, TAccountData> response) {}
        protected virtual void OnUpdateMatch(GetMatchResponse<TMatch, TAccountData> response) {}    
    }
}
