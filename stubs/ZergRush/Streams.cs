// Replacement for the ZergRush reactive library: event streams. Send delivers to the listeners in
// priority order; Listen returns the connection that stops listening when disposed.
using System;

public interface IEmptyStream
{
    IDisposable Listen(Action action, Priority priority = Priority.Normal);
}

public interface IStream<T>
{
    IDisposable Listen(Action<T> action, Priority priority = Priority.Normal);
}

public class EmptyStream : IEmptyStream, IDisposable
{
    readonly ListenerList<Action> _listeners = new ListenerList<Action>();

    public virtual IDisposable Listen(Action action, Priority priority = Priority.Normal)
    {
        return _listeners.Add(action, priority);
    }

    public void Send()
    {
        foreach (var listener in _listeners.Snapshot())
        {
            if (listener.Alive) listener.action();
        }
    }

    public void Dispose()
    {
        _listeners.Clear();
    }
}

/// <summary>
/// Each listener hears one Send and is then dropped, so a listener added after a Send waits for the
/// next one.
/// </summary>
public class OnceEmptyStream : IEmptyStream, IDisposable
{
    readonly ListenerList<Action> _listeners = new ListenerList<Action>();

    public IDisposable Listen(Action action, Priority priority = Priority.Normal)
    {
        return _listeners.Add(action, priority);
    }

    public void Send()
    {
        var listeners = _listeners.Snapshot();
        _listeners.Clear();
        foreach (var listener in listeners) listener.action();
    }

    public void Dispose()
    {
        _listeners.Clear();
    }
}

public class Stream<T> : IStream<T>, IDisposable
{
    readonly ListenerList<Action<T>> _listeners = new ListenerList<Action<T>>();

    public IDisposable Listen(Action<T> action, Priority priority = Priority.Normal)
    {
        return _listeners.Add(action, priority);
    }

    public IDisposable Listen(Action action, Priority priority = Priority.Normal)
    {
        return _listeners.Add(_ => action(), priority);
    }

    public void Send(T value)
    {
        foreach (var listener in _listeners.Snapshot())
        {
            if (listener.Alive) listener.action(value);
        }
    }

    /// <summary>Like Send, but stops before the next listener once superseded returns true.</summary>
    internal void Send(T value, Func<bool> superseded)
    {
        foreach (var listener in _listeners.Snapshot())
        {
            if (superseded()) return;
            if (listener.Alive) listener.action(value);
        }
    }

    public void Dispose()
    {
        _listeners.Clear();
    }
}

public class Stream<T1, T2> : IDisposable
{
    readonly ListenerList<Action<T1, T2>> _listeners = new ListenerList<Action<T1, T2>>();

    public IDisposable Listen(Action<T1, T2> action, Priority priority = Priority.Normal)
    {
        return _listeners.Add(action, priority);
    }

    public IDisposable Listen(Action action, Priority priority = Priority.Normal)
    {
        return _listeners.Add((a, b) => action(), priority);
    }

    public void Send(T1 first, T2 second)
    {
        foreach (var listener in _listeners.Snapshot())
        {
            if (listener.Alive) listener.action(first, second);
        }
    }

    public void Dispose()
    {
        _listeners.Clear();
    }
}

public class Stream<T1, T2, T3> : IDisposable
{
    readonly ListenerList<Action<T1, T2, T3>> _listeners = new ListenerList<Action<T1, T2, T3>>();

    public IDisposable Listen(Action<T1, T2, T3> action, Priority priority = Priority.Normal)
    {
        return _listeners.Add(action, priority);
    }

    public void Send(T1 first, T2 second, T3 third)
    {
        foreach (var listener in _listeners.Snapshot())
        {
            if (listener.Alive) listener.action(first, second, third);
        }
    }

    public void Dispose()
    {
        _listeners.Clear();
    }
}
