namespace OBDALIA.Utils
{
    /// <summary>
    /// Handle on an operation that finishes later; poll Done or wait on it with WaitFor.
    /// </summary>
    public interface IAsyncOp
    {
        bool Done { get; }
    }

    public interface IAsyncOp<T> : IAsyncOp
    {
        T Value { get; }
    }
}
