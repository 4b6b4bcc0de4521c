// Replacement for the ZergRush reactive library: a group of cells whose listeners are told about
// changes only when the group is updated (the level updates its graph every 0.2 s).
using System;
using System.Collections.Generic;

/// <summary>
/// Cells made with MapInGraph / MergeInGraph belong to a graph. Reading them always gives the
/// current value; their listeners hear a change only on Update, which compares each cell with what
/// its listener last saw, so it also catches changes of things the formula reads outside cells.
/// Update runs the graph's own cells, then its child graphs. While ParticipateInUpdateCondition
/// returns false the graph and its children are skipped.
/// </summary>
public class CellsGraph : IDisposable
{
    public Func<bool> ParticipateInUpdateCondition;

    readonly EmptyStream _updated = new EmptyStream();
    readonly List<CellsGraph> _children = new List<CellsGraph>();
    CellsGraph _parent;
    bool _disposed;

    public CellsGraph()
    {
    }

    public CellsGraph(CellsGraph parent)
    {
        if (parent == null) return;
        _parent = parent;
        parent._children.Add(this);
    }

    public void Update()
    {
        if (_disposed) return;
        if (ParticipateInUpdateCondition != null && !ParticipateInUpdateCondition()) return;
        _updated.Send();
        foreach (var child in _children.ToArray()) child.Update();
    }

    internal IDisposable ListenUpdate(Action action, Priority priority)
    {
        return _updated.Listen(action, priority);
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        _updated.Dispose();
        if (_parent != null) _parent._children.Remove(this);
        _parent = null;
    }
}

/// <summary>A cell of a graph: computed on read, announced on the graph's Update.</summary>
class GraphCell<T> : DerivedCell<T>
{
    readonly CellsGraph _graph;
    readonly Func<T> _compute;

    public GraphCell(CellsGraph graph, Func<T> compute)
    {
        _graph = graph;
        _compute = compute;
    }

    public override T value => _compute();

    protected override IDisposable WatchSources(Action changed, Priority priority)
    {
        return _graph.ListenUpdate(changed, priority);
    }
}
