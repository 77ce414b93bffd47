using System;
using System.Collections;

/// <summary>
/// Runs a coroutine step by step for the engine and keeps any exception it throws, which ends it.
/// </summary>
public class AsyncRoutine : IAsyncRoutine
{
    private readonly IEnumerator _routine;
    private bool _killed;

    public AsyncRoutine(IEnumerator routine)
    {
        _routine = routine;
    }

    public Exception Exception { get; private set; }

    public object Current
    {
        get { return _routine.Current; }
    }

    public virtual bool MoveNext()
    {
        if (_killed)
        {
            return false;
        }
        try
        {
            return _routine.MoveNext();
        }
        catch (Exception e)
        {
            Exception = e;
            return false;
        }
    }

    public void Reset()
    {
        _routine.Reset();
    }

    public void Kill()
    {
        _killed = true;
    }
}

/// <summary>
/// Also keeps the last value of type T that the coroutine yielded.
/// </summary>
public class AsyncRoutine<T> : AsyncRoutine, IAsyncRoutine<T>
{
    public AsyncRoutine(IEnumerator routine) : base(routine)
    {
    }

    public T Value { get; private set; }

    public override bool MoveNext()
    {
        if (!base.MoveNext())
        {
            return false;
        }
        if (Current is T)
        {
            Value = (T)Current;
        }
        return true;
    }
}
