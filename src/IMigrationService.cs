using OBDALIA.ObjectRegistry;

/// <summary>
/// Brings data stored by older client versions up to date.
/// </summary>
public interface IMigrationService : IObjectRegistryClient, IService
{
}
