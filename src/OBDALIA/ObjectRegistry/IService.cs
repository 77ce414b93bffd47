using UnityEngine;

namespace OBDALIA.ObjectRegistry
{
    // A service is a registry client with additional status information
    public interface IService : IObjectRegistryClient
    {
        /// <summary>
        /// INITIALIZING is 0 in ServiceStatus, so a status that was never assigned reads as
        /// initializing.
        /// </summary>
        ServiceStatus Status { get; }

        // Get a boolean indicating if the service is ready
        bool IsReady { get; }
    }

    // Possible values for the status of a service
    public enum ServiceStatus
    {
        INITIALIZING,
        READY,
        FAILED
    }
}
