// Replacement for the ZergRush reactive library: cells computed from other cells (what Map, Merge
// and the other operators of CellReactiveApi return).
using System;
using System.Collections.Generic;

/// <summary>
/// A cell whose value is computed from its sources each time it is read, so it is always current.
/// Each listener subscribes to the sources with its own priority and keeps the last value it was
/// given, so it hears only real changes. Disposing the cell ends all its listeners.
/// </summary>
abstract class DerivedCell<T> : ICell<T>
{
    readonly List<IDisposable> _listeners = new List<IDisposable>();
    EmptyStream _dirty;

    public abstract T value { get; }

    /// <summary>Subscribes the action to every change of the sources.</summary>
    protected abstract IDisposable WatchSources(Action changed, Priority priority);

    public virtual IDisposable ListenUpdates(Action<T> action, Priority priority = Priority.Normal)
    {
        if (Disposed) return EmptyConnection.Instance;
        var last = value;
        return Track(WatchSources(() =>
        {
            var now = value;
            if (EqualityChecker.Equals(last, now)) return;
            last = now;
            action(now);
        }, priority));
    }

    protected IDisposable Track(IDisposable sourceConnection)
    {
        var connection = new Connection { cell = this, sources = sourceConnection };
        _listeners.Add(connection);
        return connection;
    }

    class Connection : IDisposable
    {
        public DerivedCell<T> cell;
        public IDisposable sources;

        public void Dispose()
        {
            if (cell == null) return;
            cell._listeners.Remove(this);
            cell = null;
            sources.Dispose();
        }
    }

    public IDisposable Bind(Action<T> action, Priority priority = Priority.Normal)
    {
        action(value);
        return ListenUpdates(action, priority);
    }

    public IDisposable OnChanged(Action action, Priority priority = Priority.Normal)
    {
        return ListenUpdates(_ => action(), priority);
    }

    public IDisposable BindGraph(Action<T> action, Priority priority = Priority.Normal)
    {
        return Bind(action, priority);
    }

    public IDisposable ListenGraphUpdates(Action<T> action, Priority priority = Priority.Normal)
    {
        return ListenUpdates(action, priority);
    }

    /// <summary>Listening to it listens to the sources: it fires whenever an input changes.</summary>
    public EmptyStream Dirty => _dirty ?? (_dirty = new ForwardedEmptyStream(WatchSources));
    public bool IsDirty { get; set; }
    public int graphLayer { get; set; }
    public bool Active { get; set; } = true;
    public EqualityChecker<T> EqualityChecker => EqualityChecker<T>.Default;
    public bool Disposed { get; private set; }

    public virtual void Dispose()
    {
        if (Disposed) return;
        Disposed = true;
        foreach (var listener in _listeners.ToArray()) listener.Dispose();
    }
}

/// <summary>An empty stream whose listeners are handed on to another subscription.</summary>
class ForwardedEmptyStream : EmptyStream
{
    readonly Func<Action, Priority, IDisposable> _listen;

    public ForwardedEmptyStream(Func<Action, Priority, IDisposable> listen)
    {
        _listen = listen;
    }

    public override IDisposable Listen(Action action, Priority priority = Priority.Normal)
    {
        return _listen(action, priority);
    }
}

/// <summary>A cell computed from a fixed set of source cells.</summary>
class FuncCell<T> : DerivedCell<T>
{
    readonly Func<T> _compute;
    readonly ICell[] _sources;

    public FuncCell(Func<T> compute, params ICell[] sources)
    {
        _compute = compute;
        _sources = sources;
    }

    public override T value => _compute();

    protected override IDisposable WatchSources(Action changed, Priority priority)
    {
        if (_sources.Length == 1) return _sources[0].OnChanged(changed, priority);
        var connections = new MultiConnection();
        foreach (var source in _sources) connections.Add(source.OnChanged(changed, priority));
        return connections;
    }
}

/// <summary>
/// Maps the source's value, and also reports a change whenever one of the cells found on the
/// mapped value (through the getters) changes, even if the mapped value itself stays the same.
/// </summary>
class DeepCell<TSource, T> : DerivedCell<T> where T : class
{
    readonly ICell<TSource> _source;
    readonly Func<TSource, T> _map;
    readonly Func<object, ICell>[] _deepCells;

    public DeepCell(ICell<TSource> source, Func<TSource, T> map, Func<object, ICell>[] deepCells)
    {
        _source = source;
        _map = map;
        _deepCells = deepCells;
    }

    public override T value => _map(_source.value);

    public override IDisposable ListenUpdates(Action<T> action, Priority priority = Priority.Normal)
    {
        if (Disposed) return EmptyConnection.Instance;
        return Track(WatchSources(() => action(value), priority));
    }

    protected override IDisposable WatchSources(Action changed, Priority priority)
    {
        var deep = new MultiConnection();
        Action watchDeep = () =>
        {
            deep.Dispose();
            var mapped = value;
            if (mapped == null) return;
            foreach (var getter in _deepCells)
            {
                var cell = getter(mapped);
                if (cell != null) deep.Add(cell.OnChanged(changed, priority));
            }
        };
        watchDeep();
        var connections = new MultiConnection();
        connections.Add(_source.OnChanged(() =>
        {
            watchDeep();
            changed();
        }, priority));
        connections.Add(deep);
        return connections;
    }
}
