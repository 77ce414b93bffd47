using UnityEngine;
using OBDALIA.NBAEngine.Events;

/// <summary>
/// The interface for engine events.
/// </summary>
public interface IEngineEventHandler
{
    /// <summary>
    /// Returns a YieldInstruction so a coroutine can yield on it before dispatching the next event.
    /// </summary>
    YieldInstruction Dispatch(EventData data);
}
