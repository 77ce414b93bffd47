/*
 * Network reachability: a current NetworkStatus plus an event carrying status values.
 */
using System;
using UnityEngine;

namespace OBDALIA.Reachability
{
    public enum NetworkStatus
    {
        UNKNOWN,
        OFFLINE,
        ONLINE
    }

    public interface IReachability
    {
        event Action<NetworkStatus> StatusUpdated;
        NetworkStatus Status { get; }
    }
}
