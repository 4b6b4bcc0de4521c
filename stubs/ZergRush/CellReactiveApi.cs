// Replacement for the ZergRush reactive library: the operators that build cells from cells.
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The derived cells are always current when read; their listeners hear each real change. Operators
/// over a collection watch the cells it holds when they are built.
/// </summary>
public static class CellReactiveApi
{
    public static ICell<TResult> Map<T, TResult>(this ICell<T> cell, Func<T, TResult> map)
    {
        return new FuncCell<TResult>(() => map(cell.value), cell);
    }

    public static ICell<TResult> Select<T, TResult>(this ICell<T> cell, Func<T, TResult> map)
    {
        return Map(cell, map);
    }

    public static ICell<TResult> Merge<T1, T2, TResult>(this ICell<T1> first, ICell<T2> second,
        Func<T1, T2, TResult> merge)
    {
        return new FuncCell<TResult>(() => merge(first.value, second.value), first, second);
    }

    public static ICell<TResult> Merge<T1, T2, T3, TResult>(this ICell<T1> first, ICell<T2> second,
        ICell<T3> third, Func<T1, T2, T3, TResult> merge)
    {
        return new FuncCell<TResult>(() => merge(first.value, second.value, third.value), first, second, third);
    }

    /// <summary>Merges a collection of cells: the function gets the collection itself.</summary>
    public static ICell<TResult> Merge<T, TResult>(Func<IEnumerable<ICell<T>>, TResult> merge,
        IEnumerable<ICell<T>> cells)
    {
        return new FuncCell<TResult>(() => merge(cells), cells.ToArray<ICell>());
    }

    public static ICell<TResult> Merge<T, TResult>(this IEnumerable<ICell<T>> cells,
        Func<IEnumerable<ICell<T>>, TResult> merge)
    {
        return Merge(merge, cells);
    }

    /// <summary>Merges a list of items through the cell each item exposes.</summary>
    public static ICell<TResult> Merge<TItem, TValue, TResult>(Func<List<TItem>, TResult> merge,
        Func<TItem, ICell<TValue>> cellOf, List<TItem> items)
    {
        return new FuncCell<TResult>(() => merge(items), items.Select(item => (ICell)cellOf(item)).ToArray());
    }

    public static ICell<TResult> MapInGraph<T, TResult>(this ICell<T> cell, CellsGraph graph,
        Func<T, TResult> map)
    {
        return new GraphCell<TResult>(graph, () => map(cell.value));
    }

    public static ICell<TResult> MergeInGraph<T1, T2, TResult>(this ICell<T1> first, CellsGraph graph,
        ICell<T2> second, Func<T1, T2, TResult> merge)
    {
        return new GraphCell<TResult>(graph, () => merge(first.value, second.value));
    }

    public static ICell<int> MergeSum(this ICell<int>[] cells)
    {
        return new FuncCell<int>(() =>
        {
            var sum = 0;
            foreach (var cell in cells) sum += cell.value;
            return sum;
        }, cells);
    }

    public static ICell<float> MergeSum(this ICell<float>[] cells)
    {
        return new FuncCell<float>(() =>
        {
            var sum = 0f;
            foreach (var cell in cells) sum += cell.value;
            return sum;
        }, cells);
    }

    public static ICell<int> MergeSumParams(this ICell<int>[] cells)
    {
        return MergeSum(cells);
    }

    /// <summary>True while the predicate holds for the value of any of the cells.</summary>
    public static ICell<bool> MergeAnyTrue<T>(this IEnumerable<ICell<T>> cells, Func<T, bool> predicate)
    {
        var array = cells.ToArray();
        return new FuncCell<bool>(() =>
        {
            foreach (var cell in array)
            {
                if (predicate(cell.value)) return true;
            }
            return false;
        }, array);
    }

    /// <summary>True while any of the cells holds a value for which the predicate holds.</summary>
    public static ICell<bool> MergeAnyNotNullAndTrue<T>(this IEnumerable<ICell<T>> cells, Func<T, bool> predicate)
        where T : class
    {
        var array = cells.ToArray();
        return new FuncCell<bool>(() =>
        {
            foreach (var cell in array)
            {
                var value = cell.value;
                if (value != null && predicate(value)) return true;
            }
            return false;
        }, array);
    }

    /// <summary>The largest selected number over the cells that hold a value; 0 if none does.</summary>
    public static ICell<int> MergeMaxNullable<T>(this IEnumerable<ICell<T>> cells, Func<T, int> selector)
        where T : class
    {
        var array = cells.ToArray();
        return new FuncCell<int>(() =>
        {
            int? max = null;
            foreach (var cell in array)
            {
                var value = cell.value;
                if (value == null) continue;
                var number = selector(value);
                if (max == null || number > max) max = number;
            }
            return max ?? default(int);
        }, array);
    }

    /// <summary>How many of the items have their condition cell true.</summary>
    public static ICell<int> MergeIntoConditionalCounter<T>(this IEnumerable<T> items, Func<T, ICell<bool>> condition)
    {
        var cells = items.Select(condition).ToArray();
        return new FuncCell<int>(() =>
        {
            var count = 0;
            foreach (var cell in cells)
            {
                if (cell.value) count++;
            }
            return count;
        }, cells);
    }

    /// <summary>
    /// Maps the value and also reports a change when any cell that the getters find on the mapped
    /// value changes.
    /// </summary>
    public static ICell<TResult> MapWithDeepCells<T, TResult>(this ICell<T> cell, Func<T, TResult> map,
        Func<object, ICell>[] deepCells) where TResult : class
    {
        return new DeepCell<T, TResult>(cell, map, deepCells);
    }

    /// <summary>Calls the action with (previous, current): at once with the current value twice, then on every change.</summary>
    public static IDisposable BindHistoric<T>(this ICell<T> cell, Action<T, T> action,
        Priority priority = Priority.Normal)
    {
        var previous = cell.value;
        action(previous, previous);
        return cell.ListenUpdates(value =>
        {
            var last = previous;
            previous = value;
            action(last, value);
        }, priority);
    }
}
