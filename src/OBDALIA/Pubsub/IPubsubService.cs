/*
 * Publish/subscribe service contract, also a registry client and status-reporting service.
 * Publish, Subscribe, Unsubscribe, Presence and RegisterDevice each return an asynchronous bool
 * result per channel. Incoming traffic surfaces through the MessageReceived and PresenceReceived
 * events, or through WaitForMessage, which resolves to one message matching a filter.
 */
using System;
using OBDALIA.ObjectRegistry;
using OBDALIA.Utils;

namespace OBDALIA.Pubsub
{
    public enum PresenceAction
    {
        JOIN,
        LEAVE,
        TIMEOUT
    }

    public interface IPubsubService : IObjectRegistryClient, IService
    {
        event Action<Message> MessageReceived;
        event Action<Presence> PresenceReceived;

        IAsyncOp<bool> Publish(string channel, object message);
        IAsyncOp<bool> Subscribe(string channel);
        IAsyncOp<bool> Unsubscribe(string channel);
        IAsyncOp<bool> Presence(string channel);
        IAsyncOp<bool> RegisterDevice(string channel, string deviceId, string serviceType);
        /// <summary>
        /// timeout defaults to 10; its unit is set by the implementing class.
        /// </summary>
        IAsyncOp<Message> WaitForMessage(Predicate<Message> messageFilter, int timeout = 10);
        /// <summary>
        /// The generic overload adds a second predicate over a typed payload D, checked alongside
        /// the message predicate.
        /// </summary>
        IAsyncOp<Message> WaitForMessage<D>(Predicate<Message> messageFilter, Predicate<D> dataFilter, int timeout = 10);
    }
}
