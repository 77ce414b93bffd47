using System.Collections.Generic;
using OBDALIA.Renrevel;

namespace TC.Analytics
{
    /// <summary>
    /// Posts event batches to the backend's "events" resource.
    /// </summary>
    public class RenrevelAnalyticsEndpoint : BaseClient<ServerMessage>, IAnalyticsEndpoint
    {
        public void Send(AnalyticsEvent[] events)
        {
            _connection.UploadObject<Dictionary<string, object>>("events", "POST", events, null, null, null);
        }
    }
}
