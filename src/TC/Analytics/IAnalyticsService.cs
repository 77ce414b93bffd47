/*
 * Contracts of the analytics path: the service takes events and login state, and it hands batches
 * of AnalyticsEvent to an endpoint.
 */
using System.Collections.Generic;
using OBDALIA.ObjectRegistry;

namespace TC.Analytics
{
    public interface IAnalyticsService : IObjectRegistryClient
    {
        void Track(string eventName, Dictionary<string, object> data = null, bool sendToServer = false);
        void TrackLogin(string accountId);
        void TrackLogout();
        void Flush();
    }

    /// <summary>
    /// Where analytics events are delivered.
    /// </summary>
    public interface IAnalyticsEndpoint
    {
        void Send(AnalyticsEvent[] events);
    }

    public class AnalyticsEvent
    {
        public string Name;
        public string AccountId;
        /// <summary>
        /// Null when the event was tracked without data, which is the default in
        /// AnalyticsService.Track.
        /// </summary>
        public Dictionary<string, object> Data;
    }
}
