using System;
using System.Collections;

using OBDALIA.Utils;

/// <summary>
/// Interface for handling an asynchronous task.
/// </summary>
public interface IAsyncRoutine : IEnumerator
{
    /// <summary>
    /// Kills this task.
    /// </summary>
    void Kill();

    /// <summary>
    /// Gets any Exception that might have occurred durring execution.
    /// </summary>
    Exception Exception { get; }
}

/// <summary>
/// Generic version of <see cref="IAsyncRoutine"/>.
/// </summary>
/// <typeparam name="T">The type.</typeparam>
public interface IAsyncRoutine<T> : IEnumerator, IAsyncRoutine
{
    /// <summary>
    /// The value returned by this routine.
    /// </summary>
    T Value { get; }
}
