// Replacement for the ZergRush reactive library: the priority-ordered listener list behind every
// stream and cell.
using System;
using System.Collections.Generic;

/// <summary>
/// Listeners sorted by priority (stable). A send walks a snapshot, so listeners added during a send
/// wait for the next one and listeners removed during a send are skipped.
/// </summary>
class ListenerList<TAction> where TAction : class
{
    internal class Entry : IDisposable
    {
        public TAction action;
        public Priority priority;
        public ListenerList<TAction> owner;

        public bool Alive => owner != null;

        public void Dispose()
        {
            if (owner == null) return;
            owner.Remove(this);
            owner = null;
        }
    }

    readonly List<Entry> _entries = new List<Entry>();
    Entry[] _snapshot;

    public int Count => _entries.Count;

    public Entry Add(TAction action, Priority priority)
    {
        var entry = new Entry { action = action, priority = priority, owner = this };
        var index = _entries.Count;
        while (index > 0 && _entries[index - 1].priority > priority) index--;
        _entries.Insert(index, entry);
        _snapshot = null;
        return entry;
    }

    void Remove(Entry entry)
    {
        _entries.Remove(entry);
        _snapshot = null;
    }

    public Entry[] Snapshot()
    {
        return _snapshot ?? (_snapshot = _entries.ToArray());
    }

    public void Clear()
    {
        foreach (var entry in _entries) entry.owner = null;
        _entries.Clear();
        _snapshot = null;
    }
}

/// <summary>A connection that holds nothing: what a cell that never changes hands out.</summary>
class EmptyConnection : IDisposable
{
    public static readonly EmptyConnection Instance = new EmptyConnection();

    public void Dispose()
    {
    }
}

/// <summary>Several connections ended together.</summary>
class MultiConnection : IDisposable
{
    readonly List<IDisposable> _connections = new List<IDisposable>();

    public void Add(IDisposable connection)
    {
        _connections.Add(connection);
    }

    public void Dispose()
    {
        foreach (var connection in _connections) connection.Dispose();
        _connections.Clear();
    }
}
