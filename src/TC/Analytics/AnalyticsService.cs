/*
 * Logs every tracked event. Only events flagged for the server are queued, stamped with the
 * account id current when they are tracked. LateUpdate flushes the queue once per frame, sending
 * it as one array, and the queue is kept until an endpoint is set.
 */
using System.Collections.Generic;
using OBDALIA.ObjectRegistry;
using UnityEngine;
using Logger = OBDALIA.Utils.Logger;

namespace TC.Analytics
{
    /// <summary>
    /// Logs every event; events meant for the server are queued and sent in one batch at the end
    /// of the frame or on Flush.
    /// </summary>
    public class AnalyticsService : MonoBehaviour, IAnalyticsService
    {
        [ObjectRegistryDependency]
        protected IAnalyticsEndpoint _endpoint;

        private readonly List<AnalyticsEvent> _pending = new List<AnalyticsEvent>();
        private string _accountId;

        public void Track(string eventName, Dictionary<string, object> data = null, bool sendToServer = false)
        {
            Logger.Log("Analytics: " + eventName);
            if (sendToServer)
            {
                _pending.Add(new AnalyticsEvent { Name = eventName, AccountId = _accountId, Data = data });
            }
        }

        public void TrackLogin(string accountId)
        {
            // Set before tracking so the login event already carries the new account id.
            _accountId = accountId;
            Track("login", null, true);
        }

        public void TrackLogout()
        {
            // Tracked before the id is cleared, so the logout event still carries the account that
            // left.
            Track("logout", null, true);
            _accountId = null;
        }

        public void Flush()
        {
            if (_pending.Count > 0 && _endpoint != null)
            {
                _endpoint.Send(_pending.ToArray());
                // The array sent is a copy made by ToArray, so clearing the queue afterwards does
                // not empty it.
                _pending.Clear();
            }
        }

        public void LateUpdate()
        {
            Flush();
        }
    }
}
