using System.Collections;

/// <summary>
/// The result of a function that Starts a Coroutine.
/// </summary>
public class ViewAsyncRoutine<T> : IEnumerator, IViewAsyncRoutine<T>
{
    private T _value;
    private System.Exception _exception;
    private IEnumerator _coroutine;
    
    public ViewAsyncRoutine(IEnumerator coroutine)
    {
        _coroutine = coroutine;
    }
    
    /// <summary>
    /// Gets the async result. May throw if an exception occurred.
    /// </summary>
    public T Value
    {
        get
        {
            // If an exception occurred, we throw it now that the Value is being accessed.
            if (_exception != null)
            {
                // The exception is rethrown only when Value is read, not when the coroutine stops.
                throw _exception;
            }
            
            return _value;
        }
    }
    
    #region IEnumerator implementation
    
    public object Current
    {
        get
        {
            var current = _coroutine.Current;
            
            // The result is captured only when Current is read, so a runner must read Current
            // after each MoveNext.
            if (current != null && current is T)
            {
                _value = (T)current;
            }
            
            return _coroutine.Current;
        }
    }
    
    public bool MoveNext()
    {
        try
        {
            return _coroutine.MoveNext();
        }
        catch (System.Exception e)
        {
            _exception = e;
            return false;
        }
    }
    
    public void Reset()
    {
        _coroutine.Reset();
    }
    
    #endregion
}
