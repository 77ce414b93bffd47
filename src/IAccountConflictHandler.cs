using OBDALIA.Social;

/// <summary>
/// Interface for resolving account conflicts with a network provider.
/// </summary>
public interface IAccountConflictHandler
{
    /// <summary>
    /// Handles a conflict for the given provider.
    /// </summary>
    /// <param name="provider">The network provider.</param>
    /// <returns>A routine whose value tells the outcome.</returns>
    IAsyncRoutine<bool> HandleConflict(INetworkProvider provider);
}
