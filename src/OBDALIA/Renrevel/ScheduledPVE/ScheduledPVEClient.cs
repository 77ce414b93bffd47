/*
 * Client for scheduled PvE events and the matches nested under each one. Two helpers build every
 * path, and each public method pairs a path with either a GET or a PATCH on the inherited
 * _connection. Each call also passes the caller's callbacks and a protected virtual hook that is
 * empty here. Updates take an array of ServerDataOperation, which the four op classes at the top
 * prefill as REPLACE operations on /status, /score and /win. Replies are read into wrapper classes
 * whose JsonName attributes give the key the payload sits under.
 */
using System;
using System.Collections.Generic;
using JsonFx.Json;

namespace OBDALIA.Renrevel.ScheduledPVE
{
    public class ScheduledPVEStatusOp : ServerDataOperation
    {
        /// <summary>
        /// Sends the lower-cased enum name, so IN_PROGRESS becomes "in_progress" at "/status".
        /// </summary>
        public ScheduledPVEStatusOp(ScheduledPVE.StatusType status) : base (OperationType.REPLACE, "/status", status.ToString().ToLower())
        {}
    }

    public class ScheduledPVEMatchStatusOp : ServerDataOperation
    {
        /// <summary>
        /// COMPLETED becomes "completed". UPCOMING and INPROGRESS share one value, so both produce
        /// the same text.
        /// </summary>
        public ScheduledPVEMatchStatusOp(ScheduledPVEMatch.StatusType status) : base (OperationType.REPLACE, "/status", status.ToString().ToLower())
        {}
    }

    public class ScheduledPVEMatchScoreOp : ServerDataOperation
    {
        /// <summary>
        /// The whole score dictionary is passed as the replacement value for "/score".
        /// </summary>
        public ScheduledPVEMatchScoreOp(Dictionary<string, int> score) : base (OperationType.REPLACE, "/score", score)
        {}
    }

    public class ScheduledPVEMatchWinOp : ServerDataOperation
    {
        /// <summary>
        /// Replaces "/win" with the given true or false.
        /// </summary>
        public ScheduledPVEMatchWinOp(bool win) : base (OperationType.REPLACE, "/win", win)
        {}
    }
    
    public class ScheduledPVEResponse
    {
        public ScheduledPVEResponse()
        {}

        /// <summary>
        /// JsonName maps the reply's "scheduled_pve" key to this property; the plural and match
        /// wrappers below do the same with their own keys.
        /// </summary>
        [JsonName("scheduled_pve", JsonNameAttribute.ReadWriteMode.ReadWrite)]
        public ScheduledPVE ScheduledPVE { get; protected set; }
    }

    public class ScheduledPVEsResponse
    {
        public ScheduledPVEsResponse()
        {}

        [JsonName("scheduled_pves", JsonNameAttribute.ReadWriteMode.ReadWrite)]
        public ScheduledPVE[] ScheduledPVEs { get; protected set; }
    }
    
    public class ScheduledPVEMatchResponse
    {
        public ScheduledPVEMatchResponse()
        {}

        [JsonName("scheduled_pve_match", JsonNameAttribute.ReadWriteMode.ReadWrite)]
        public ScheduledPVEMatch ScheduledPVEMatch { get; protected set; }
    }

    public class ScheduledPVEMatchesResponse
    {
        public ScheduledPVEMatchesResponse()
        {}

        [JsonName("scheduled_pve_matches", JsonNameAttribute.ReadWriteMode.ReadWrite)]
        public ScheduledPVEMatch[] ScheduledPVEMatches { get; protected set; }
    }

    /// <summary>
    /// Both update methods return only this success flag, not the updated event or match, so a
    /// caller needing the new state must fetch it again.
    /// </summary>
    public class UpdateResponse
    {
        public UpdateResponse()
        {}

        public bool Success { get; protected set; }
    }

    public class ScheduledPVEClient<TServerMessage> : BaseClient<TServerMessage>, IScheduledPVEClient
        where TServerMessage : class
    {
        /// <summary>
        /// A null id gives "scheduled_pves" and "42" gives "scheduled_pves/42". Only null is
        /// tested, so an empty id adds a trailing slash.
        /// </summary>
        protected string BuildScheduledPVEAction(string id = null)
        {
            return "scheduled_pves" + (id != null ? "/" + id : string.Empty);
        }

        /// <summary>
        /// Parent "7" with no id gives "scheduled_pves/7/matches", and with id "3" gives
        /// "scheduled_pves/7/matches/3". A null parent drops the parent segment, giving
        /// "scheduled_pves/matches".
        /// </summary>
        protected string BuildScheduledPVEMatchAction(string parentId, string id = null)
        {
            return BuildScheduledPVEAction(parentId) + "/matches" + (id != null ? "/" + id : string.Empty);
        }

        /// <summary>
        /// Calls the builder with no id, so this reads the collection path "scheduled_pves".
        /// </summary>
        public IAsyncAPICall<ScheduledPVEsResponse> GetAllScheduledPVEs(Action<ScheduledPVEsResponse> callback, Action<APIError> errorCallback)
        {
            return _connection.GetObject(BuildScheduledPVEAction(), callback, errorCallback, OnGetAllScheduledPVEsComplete);
        }

        public IAsyncAPICall<ScheduledPVEResponse> GetScheduledPVE(string id, Action<ScheduledPVEResponse> callback, Action<APIError> errorCallback)
        {
            return _connection.GetObject(BuildScheduledPVEAction(id), callback, errorCallback, OnGetScheduledPVEComplete);
        }

        /// <summary>
        /// ops becomes the PATCH body; for example, one ScheduledPVEStatusOp(COMPLETED) marks the
        /// event completed.
        /// </summary>
        public IAsyncAPICall<UpdateResponse> UpdateScheduledPVE(string id, ServerDataOperation[] ops, Action<UpdateResponse> callback, Action<APIError> errorCallback)
        {
            return _connection.UploadObject(BuildScheduledPVEAction(id), "PATCH", ops, callback, errorCallback, OnUpdateScheduledPVEComplete);
        }

        /// <summary>
        /// Leaving out the match id makes this read the whole matches list under the parent event.
        /// </summary>
        public IAsyncAPICall<ScheduledPVEMatchesResponse> GetAllScheduledPVEMatches(string parentId, Action<ScheduledPVEMatchesResponse> callback, Action<APIError> errorCallback)
        {
            return _connection.GetObject(BuildScheduledPVEMatchAction(parentId), callback, errorCallback, OnGetAllScheduledPVEMatchesComplete);
        }

        public IAsyncAPICall<ScheduledPVEMatchResponse> GetScheduledPVEMatch(string parentId, string id, Action<ScheduledPVEMatchResponse> callback, Action<APIError> errorCallback)
        {
            return _connection.GetObject(BuildScheduledPVEMatchAction(parentId, id), callback, errorCallback, OnGetScheduledPVEMatchComplete);
        }

        public IAsyncAPICall<UpdateResponse> UpdateScheduledPVEMatch(string parentId, string id, ServerDataOperation[] ops, Action<UpdateResponse> callback, Action<APIError> errorCallback)
        {
            // Same PATCH pattern on the nested match path; one array can carry
            // ScheduledPVEMatchWinOp, ScheduledPVEMatchScoreOp and ScheduledPVEMatchStatusOp
            // together.
            return _connection.UploadObject(BuildScheduledPVEMatchAction(parentId, id), "PATCH", ops, callback, errorCallback, OnUpdateScheduledPVEMatchComplete);
        }

        /// <summary>
        /// Completion hooks passed to _connection with each request; they are empty here so
        /// subclasses can override only the ones they need.
        /// </summary>
        protected virtual void OnGetAllScheduledPVEsComplete(ScheduledPVEsResponse response) {}
        protected virtual void OnGetScheduledPVEComplete(ScheduledPVEResponse response) {}
        protected virtual void OnUpdateScheduledPVEComplete(UpdateResponse response) {}
        protected virtual void OnGetAllScheduledPVEMatchesComplete(ScheduledPVEMatchesResponse response) {}
        protected virtual void OnGetScheduledPVEMatchComplete(ScheduledPVEMatchResponse response) {}
        protected virtual void OnUpdateScheduledPVEMatchComplete(UpdateResponse response) {}
    }
}
