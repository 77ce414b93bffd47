/*
 * Base class for typed handlers. Dispatch casts the incoming EventData to T, which throws on an
 * event of another type, and returns whatever YieldInstruction the subclass gives back.
 */
using UnityEngine;
using OBDALIA.NBAEngine.Events;


public abstract class EngineEventHandler<T> : IEngineEventHandler where T : EventData
{
	protected abstract YieldInstruction HandleData(T data);

	public YieldInstruction Dispatch(EventData data)
	{
		return HandleData((T)data);
	}
}
