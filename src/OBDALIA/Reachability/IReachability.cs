using System;
using UnityEngine;

namespace OBDALIA.Reachability
{
    public enum NetworkStatus
    {
        /// <summary>
        /// UNKNOWN is 0, so a default NetworkStatus is UNKNOWN, not OFFLINE.
        /// </summary>
        UNKNOWN,
        OFFLINE,
        ONLINE,
        UNCONFIRMED = UNKNOWN, REACHABLE = ONLINE, UNREACHABLE = OFFLINE
    }

    public interface IReachability
    {
        event Action<NetworkStatus> StatusUpdated;
        NetworkStatus Status { get; }
    }
}
