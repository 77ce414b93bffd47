/// <summary>
/// Condition evaluated by asynchronous routines.
/// </summary>
/// <returns>True when the condition is met.</returns>
public delegate bool AsyncCondition();
