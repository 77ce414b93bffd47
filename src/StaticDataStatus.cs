using OBDALIA.ObjectRegistry;

/// <summary>
/// Static data service states by their meaning for callers.
/// </summary>
public static class StaticDataStatus
{
    public const ServiceStatus UNAVAILABLE = ServiceStatus.INITIALIZING;
}
