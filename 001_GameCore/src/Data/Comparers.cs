using System;
using System.Collections.Generic;
using System.Reflection;

namespace GameCore.Data
{
    /// <summary>
    /// Equality comparers for dictionary keys. A class marked [Comparer(typeof(T))] is the
    /// comparer of T; enums compare through EnumComp by their int value, without boxing. Types
    /// with no registered comparer get the default one.
    /// </summary>
    public static class Comparers
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<Type, object> _comparers = new Dictionary<Type, object>();

        public static IEqualityComparer<T> Get<T>()
        {
            lock (sync)
            {
                object comparer;
                if (!_comparers.TryGetValue(typeof(T), out comparer))
                {
                    comparer = Find(typeof(T)) ?? EqualityComparer<T>.Default;
                    _comparers.Add(typeof(T), comparer);
                }
                return (IEqualityComparer<T>) comparer;
            }
        }

        private static object Find(Type type)
        {
            foreach (var candidate in typeof(Comparers).Assembly.GetTypes())
            {
                var attribute = candidate.GetCustomAttribute<ComparerAttribute>();
                if (attribute != null && attribute.Type == type) return Activator.CreateInstance(candidate);
            }
            return null;
        }

        public abstract class EnumComp<T> : IEqualityComparer<T>
        {
            protected abstract int ToInt(T obj);

            public bool Equals(T x, T y)
            {
                return ToInt(x) == ToInt(y);
            }

            public int GetHashCode(T obj)
            {
                return ToInt(obj);
            }
        }
    }
}
