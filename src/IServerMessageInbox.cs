using System;

using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

/// <summary>
/// Generic over the message type so events, searches and acceptance all use the same ServerMessage
/// subtype without casts.
/// </summary>
public interface IServerMessageInbox<TServerMessage> : IObjectRegistryClient, IService where TServerMessage : ServerMessage
{
    /// <summary>
    /// Called when one or more new (current) messages have been
    /// determined to have been received.
    /// </summary>
    event Action<TServerMessage[]> NewMessagesReceived;

    /// <summary>
    /// Called after a message has been successfully processed on the server.
    /// </summary>
    event Action<TServerMessage> AcceptedMessageProcessed;

    /// <summary>
    /// The server-determined collection of currently-active messages for the
    /// logged-in user.
    /// </summary>
    TServerMessage[] ActiveMessages { get; }

    /// <summary>
    /// Searches the current collection of active messages that match the provided
    /// filter.
    /// </summary>
    TServerMessage[] FindActiveMessages(Predicate<TServerMessage> filter);

    /// <summary>
    /// Requests a refresh from the server for the logged-in user's current message.
    /// Operations using the current data should be prohibited if this is ongoing.
    /// </summary>
    /// <returns>An async operation indicating the result of the refresh.</returns>
    IAsyncOp<bool> Refresh();

    /// <summary>
    /// Accepts the specified message, indicating that it has been read.
    /// </summary>
    /// <param name="message">The ServerMessage for which the logged-in user is accepting.</param>
    /// <returns>An async operation indicating the result of the acceptance.</returns>
    IAsyncOp<bool> AcceptMessage(TServerMessage message);
}
