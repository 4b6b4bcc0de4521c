// Replacement for the ZergRush reactive library: collectors that end many subscriptions at once.
using System;
using System.Collections.Generic;

public interface IConnectionCollector : IDisposable
{
    void Add(IDisposable connection);
}

/// <summary>Holds connections until Dispose ends them all; it can be filled again afterwards.</summary>
public class ConnectionCollector : IConnectionCollector
{
    readonly List<IDisposable> _connections = new List<IDisposable>();

    public void Add(IDisposable connection)
    {
        _connections.Add(connection);
    }

    public void Dispose()
    {
        var connections = _connections.ToArray();
        _connections.Clear();
        foreach (var connection in connections) connection.Dispose();
    }
}

public static class ConnectionCollectorApi
{
    /// <summary>Puts the connection (or cell) into the collector and hands it back.</summary>
    public static T AddTo<T>(this T connection, IConnectionCollector collector) where T : IDisposable
    {
        collector.Add(connection);
        return connection;
    }
}
