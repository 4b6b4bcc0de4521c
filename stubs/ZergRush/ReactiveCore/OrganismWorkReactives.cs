// Replacement for the ZergRush reactive library: the static form of AddTo that some callers use.
using System;

namespace ZergRush.ReactiveCore
{
    public static class OrganismWorkReactives
    {
        /// <summary>Puts the connection into the collector, which ends it on Dispose.</summary>
        public static void AddTo(IDisposable connection, IConnectionCollector collector)
        {
            collector.Add(connection);
        }
    }
}
