/*
 * Wraps a value in an async operation that reports itself done immediately.
 */
using OBDALIA.Utils;

public class FailureOp<TValue> : IAsyncOp, IAsyncOp<TValue>
{
    public FailureOp(TValue value)
    {
        Value = value;
    }

    public bool Done { get { return true; } }
    public TValue Value { get; protected set; }
}
