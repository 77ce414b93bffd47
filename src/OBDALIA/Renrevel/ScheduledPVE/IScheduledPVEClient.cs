/*
 * Scheduled PVE API client with two levels: scheduled PVEs addressed by id, and their matches
 * addressed by parentId plus id. Updates at both levels take ServerDataOperation arrays and answer
 * with a plain UpdateResponse. Each call takes success and error callbacks and returns an
 * IAsyncAPICall.
 */
using System;
using OBDALIA.Renrevel;

namespace OBDALIA.Renrevel.ScheduledPVE
{
    // Interface methods that query the Renrevel ScheduledPVE API
    public interface IScheduledPVEClient
    {
        IAsyncAPICall<ScheduledPVEsResponse> GetAllScheduledPVEs(Action<ScheduledPVEsResponse> callback, Action<APIError> errorCallback);
        IAsyncAPICall<ScheduledPVEResponse> GetScheduledPVE(string id, Action<ScheduledPVEResponse> callback, Action<APIError> errorCallback);
        IAsyncAPICall<UpdateResponse> UpdateScheduledPVE(string id, ServerDataOperation[] ops, Action<UpdateResponse> callback, Action<APIError> errorCallback);
        IAsyncAPICall<ScheduledPVEMatchesResponse> GetAllScheduledPVEMatches(string parentId, Action<ScheduledPVEMatchesResponse> callback, Action<APIError> errorCallback);
        IAsyncAPICall<ScheduledPVEMatchResponse> GetScheduledPVEMatch(string parentId, string id, Action<ScheduledPVEMatchResponse> callback, Action<APIError> errorCallback);
        IAsyncAPICall<UpdateResponse> UpdateScheduledPVEMatch(string parentId, string id, ServerDataOperation[] ops, Action<UpdateResponse> callback, Action<APIError> errorCallback);
    }
}
