/*
 * Server connection contract, generic over the server message type, with the OperationType enum.
 * The GetObject, DeleteObject and UploadObject overloads each take an action name plus success,
 * error and internal callbacks, and return an IAsyncAPICall. The overloads with a trailing int
 * take an explicit timeout; the others leave it to the implementation. GetDataFile takes a URL and
 * not an action name, answers with JsonData, and has no internal callback. The connection also
 * exposes app settings and a settable session id, and raises events for server messages, server
 * time and failed calls.
 */
using System;
using System.Collections.Generic;
using OBDALIA.AppConfig;
using TC.AppConfig;
using UnityEngine;

namespace OBDALIA.Renrevel
{
    public interface IServerConnection<TServerMessage> where TServerMessage : class
    {
        event Action<TServerMessage[]> ServerMessagesReceived;
        event Action<DateTime> ServerTimeUpdated;
        event Action<APIError> CallFailed;

        AppSettings Settings { get; }
        /// <summary>
        /// Settable, so callers can install or replace the session id used by the connection.
        /// </summary>
        string SessionId { get; set; }

        IAsyncAPICall<T> GetObject<T>(string action, Dictionary<string, string> parameters, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback) where T : class;
        /// <summary>
        /// Identical to the overload above except for the explicit timeout.
        /// </summary>
        IAsyncAPICall<T> GetObject<T>(string action, Dictionary<string, string> parameters, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback, int timeout) where T : class;
        IAsyncAPICall<T> GetObject<T>(string action, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback) where T : class;
        IAsyncAPICall<T> DeleteObject<T>(string action, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback) where T : class;
        IAsyncAPICall<T> DeleteObject<T>(string action, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback, int timeout) where T : class;

        /// <summary>
        /// The method is passed as a plain string, together with the object to send.
        /// </summary>
        IAsyncAPICall<T> UploadObject<T>(string action, Dictionary<string, string> parameters, string method, object objectToSend, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback) where T : class;
        IAsyncAPICall<T> UploadObject<T>(string action, Dictionary<string, string> parameters, string method, object objectToSend, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback, int timeout) where T : class;
        IAsyncAPICall<T> UploadObject<T>(string action, string method, object objectToSend, Action<T> callback, Action<APIError> errorCallback, Action<T> internalCallback) where T : class;

        IAsyncAPICall<JsonData> GetDataFile(string dataUrl, Action<JsonData> callback, Action<APIError> errorCallback);
        IAsyncAPICall<JsonData> GetDataFile(string dataUrl, Action<JsonData> callback, Action<APIError> errorCallback, int timeout);
    }

    /// <summary>
    /// Operation kinds; the matching uses depend on the operation classes that reference them.
    /// </summary>
    public enum OperationType
    {
        ADD,
        REMOVE,
        REPLACE,
        AWARD,
        RESET_STATS,
        AUTOMATCH
    }
}
