// Replacement for the ZergRush reactive library: cells, values that tell their listeners when they
// change.
using System;
using System.Collections.Generic;

public interface ICell : IDisposable
{
    /// <summary>Calls the action on every change of the cell.</summary>
    IDisposable OnChanged(Action action, Priority priority = Priority.Normal);
}

public interface ICell<T> : ICell
{
    T value { get; }

    /// <summary>Calls the action at once with the current value, then on every change.</summary>
    IDisposable Bind(Action<T> action, Priority priority = Priority.Normal);

    /// <summary>Calls the action on every change, not at once.</summary>
    IDisposable ListenUpdates(Action<T> action, Priority priority = Priority.Normal);

    IDisposable BindGraph(Action<T> action, Priority priority = Priority.Normal);
    IDisposable ListenGraphUpdates(Action<T> action, Priority priority = Priority.Normal);

    /// <summary>Sent whenever the cell may have changed, ahead of the value listeners.</summary>
    EmptyStream Dirty { get; }
    bool IsDirty { get; set; }
    int graphLayer { get; set; }
    bool Active { get; set; }
    EqualityChecker<T> EqualityChecker { get; }
    bool Disposed { get; }
}

/// <summary>Decides whether a new value counts as a change.</summary>
public class EqualityChecker<T>
{
    internal static readonly EqualityChecker<T> Default = new EqualityChecker<T>();

    public bool Equals(T first, T second)
    {
        return EqualityComparer<T>.Default.Equals(first, second);
    }
}

/// <summary>
/// A cell that holds its value. Setting a different value notifies the listeners once; setting an
/// equal one does nothing. A listener that sets the cell again has the newer value sent to every
/// listener, and what is left of the older send is dropped, so no listener ends with a stale
/// value. SetInputCell makes it follow another cell instead.
/// </summary>
public class Cell<T> : ICell<T>
{
    protected T Value;
    protected Stream<T> update = new Stream<T>();

    EmptyStream _dirty = new EmptyStream();
    IDisposable _input;
    int _version;

    public Cell()
    {
    }

    public Cell(T value)
    {
        Value = value;
    }

    /// <summary>A cell written as text is its value's text (the screens put cells straight into labels).</summary>
    public override string ToString()
    {
        return value == null ? string.Empty : value.ToString();
    }

    public virtual T value
    {
        get { return Value; }
        set
        {
            if (EqualityChecker.Equals(Value, value)) return;
            Value = value;
            var version = ++_version;
            if (_dirty != null) _dirty.Send();
            if (update != null) update.Send(value, () => _version != version);
        }
    }

    /// <summary>
    /// From now on the cell takes the input's value, at once and on every change, until another
    /// input replaces it or the cell is disposed.
    /// </summary>
    public void SetInputCell(ICell<T> input, Priority priority = Priority.Normal)
    {
        if (_input != null) _input.Dispose();
        _input = input.Bind(v => value = v, priority);
    }

    public IDisposable Bind(Action<T> action, Priority priority = Priority.Normal)
    {
        action(value);
        return ListenUpdates(action, priority);
    }

    public IDisposable ListenUpdates(Action<T> action, Priority priority = Priority.Normal)
    {
        if (update == null) return EmptyConnection.Instance;
        return update.Listen(action, priority);
    }

    public IDisposable OnChanged(Action action, Priority priority = Priority.Normal)
    {
        if (update == null) return EmptyConnection.Instance;
        return update.Listen(action, priority);
    }

    public IDisposable BindGraph(Action<T> action, Priority priority = Priority.Normal)
    {
        return Bind(action, priority);
    }

    public IDisposable ListenGraphUpdates(Action<T> action, Priority priority = Priority.Normal)
    {
        return ListenUpdates(action, priority);
    }

    public EmptyStream Dirty => _dirty;
    public bool IsDirty { get; set; }
    public int graphLayer { get; set; }
    public bool Active { get; set; } = true;
    public EqualityChecker<T> EqualityChecker => EqualityChecker<T>.Default;

    public bool Disposed { get; private set; }

    /// <summary>Drops every listener and the input; the value stays readable.</summary>
    public virtual void Dispose()
    {
        if (Disposed) return;
        Disposed = true;
        if (_input != null) _input.Dispose();
        _input = null;
        update.Dispose();
        update = null;
        _dirty.Dispose();
        _dirty = null;
    }
}

public class BoolCell : Cell<bool>
{
}

/// <summary>
/// Constant cells, one per value: Intern hands out the same cell for equal values until Remove
/// forgets it. They never change, so listening to them costs nothing and disposing them does
/// nothing.
/// </summary>
public class StaticCell<T> : ICell<T>
{
    static readonly object Sync = new object();
    static readonly Dictionary<T, StaticCell<T>> Interned = new Dictionary<T, StaticCell<T>>();
    static StaticCell<T> _null;

    readonly T _value;
    readonly EmptyStream _dirty = new EmptyStream();

    StaticCell(T value)
    {
        _value = value;
    }

    public static StaticCell<T> Intern(T value)
    {
        lock (Sync)
        {
            StaticCell<T> cell;
            if (value == null) return _null ?? (_null = new StaticCell<T>(value));
            if (!Interned.TryGetValue(value, out cell))
            {
                cell = new StaticCell<T>(value);
                Interned.Add(value, cell);
            }
            return cell;
        }
    }

    public static void Remove(T value)
    {
        lock (Sync)
        {
            if (value != null) Interned.Remove(value);
        }
    }

    public T value => _value;

    public IDisposable Bind(Action<T> action, Priority priority = Priority.Normal)
    {
        action(_value);
        return EmptyConnection.Instance;
    }

    public IDisposable ListenUpdates(Action<T> action, Priority priority = Priority.Normal)
    {
        return EmptyConnection.Instance;
    }

    public IDisposable OnChanged(Action action, Priority priority = Priority.Normal)
    {
        return EmptyConnection.Instance;
    }

    public IDisposable BindGraph(Action<T> action, Priority priority = Priority.Normal)
    {
        return Bind(action, priority);
    }

    public IDisposable ListenGraphUpdates(Action<T> action, Priority priority = Priority.Normal)
    {
        return EmptyConnection.Instance;
    }

    public EmptyStream Dirty => _dirty;
    public bool IsDirty { get; set; }
    public int graphLayer { get; set; }
    public bool Active { get; set; } = true;
    public EqualityChecker<T> EqualityChecker => EqualityChecker<T>.Default;
    public bool Disposed => false;

    public void Dispose()
    {
    }
}
