namespace OBDALIA.ObjectRegistry
{
    /// <summary>
    /// Marks an object whose [ObjectRegistryDependency] members the Registry fills.
    /// </summary>
    public interface IObjectRegistryClient
    {
    }
}
