// Replacement for the ZergRush reactive library: a list that reports the items added to it.
using System.Collections;
using System.Collections.Generic;

public class CellList<T> : ICollection<T>
{
    readonly List<T> _items = new List<T>();

    /// <summary>Sent with each item after it has been added.</summary>
    public readonly Stream<T> addStream = new Stream<T>();

    public int Count => _items.Count;
    public bool IsReadOnly => false;

    public T this[int index]
    {
        get { return _items[index]; }
    }

    public void Add(T item)
    {
        _items.Add(item);
        addStream.Send(item);
    }

    public bool Remove(T item)
    {
        return _items.Remove(item);
    }

    public void Clear()
    {
        _items.Clear();
    }

    public bool Contains(T item)
    {
        return _items.Contains(item);
    }

    public void CopyTo(T[] array, int arrayIndex)
    {
        _items.CopyTo(array, arrayIndex);
    }

    public IEnumerator<T> GetEnumerator()
    {
        return _items.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
