/*
 * Server message API client: fetches messages of the caller's message type and accepts one message
 * by id, each with callbacks and a returned handle.
 */
using System;
using OBDALIA.Renrevel.Message;

namespace OBDALIA.Renrevel.Message
{
    // Interface methods that query the Renrevel Message API
    public interface IServerMessageClient<TServerMessage> where TServerMessage : class
    {
        IAsyncAPICall<MessagesResponse<TServerMessage>> GetMessages(Action<MessagesResponse<TServerMessage>> callback, Action<APIError> errorCallback);
        IAsyncAPICall<MessageUpdateResponse> AcceptMessage(string messageId, Action<MessageUpdateResponse> callback, Action<APIError> errorCallback);
    }
}
