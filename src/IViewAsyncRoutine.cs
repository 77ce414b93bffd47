/*
 * An enumerator routine that also exposes a typed Value result.
 */
using System.Collections;

public interface IViewAsyncRoutine<T> : IEnumerator
{
    T Value { get; }
}
