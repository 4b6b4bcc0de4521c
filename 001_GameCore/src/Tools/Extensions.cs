using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GameCore.Data;

namespace GameCore.Tools
{
    public static class Extensions
    {
        private static readonly Random _random = new Random();

        /// <summary>
        /// Disposes obj if there is one and clears the field that held it; called as
        /// field.DisposeSafe(ref field).
        /// </summary>
        public static void DisposeSafe<T>(this T obj, ref T field) where T : class, IDisposable
        {
            if (obj != null) obj.Dispose();
            field = null;
        }

        public static void DisposeSafe(this IDisposable obj)
        {
            if (obj != null) obj.Dispose();
        }

        /// <summary>
        /// Empties the collection if there is one and clears the field that held it; called as
        /// field.ClearSafe(ref field).
        /// </summary>
        public static void ClearSafe<TCollection, T>(this ICollection<T> collection, ref TCollection field)
            where TCollection : class, ICollection<T>
        {
            if (collection != null) collection.Clear();
            field = null;
        }

        /// <summary>
        /// Like ClearSafe, disposing every element first. The elements are taken from a copy, so
        /// one that removes itself from the collection while disposed does no harm.
        /// </summary>
        public static void ClearAndDisposeSafe<TCollection, T>(this ICollection<T> collection, ref TCollection field)
            where TCollection : class, ICollection<T>
        {
            if (collection != null)
            {
                foreach (var item in new List<T>(collection))
                {
                    var disposable = item as IDisposable;
                    if (disposable != null) disposable.Dispose();
                }
                collection.Clear();
            }
            field = null;
        }

        /// <summary>
        /// Like ClearSafe, disposing every value first.
        /// </summary>
        public static void ClearAndDisposeSafe<TKey, TValue>(this Dictionary<TKey, TValue> dictionary,
            ref Dictionary<TKey, TValue> field)
        {
            if (dictionary != null)
            {
                foreach (var value in new List<TValue>(dictionary.Values))
                {
                    var disposable = value as IDisposable;
                    if (disposable != null) disposable.Dispose();
                }
                dictionary.Clear();
            }
            field = null;
        }

        /// <summary>
        /// The first element that matches, or the first of all when predicate is null; default when
        /// there is none.
        /// </summary>
        public static T FirstMatch<T>(this IEnumerable<T> source, Func<T, bool> predicate = null)
        {
            foreach (var item in source)
            {
                if (predicate == null || predicate(item)) return item;
            }
            return default(T);
        }

        /// <summary>
        /// The last element that matches; default when there is none.
        /// </summary>
        public static T LastMatch<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            var result = default(T);
            foreach (var item in source)
            {
                if (predicate(item)) result = item;
            }
            return result;
        }

        /// <summary>
        /// A random element; default for an empty sequence.
        /// </summary>
        public static T Random<T>(this IEnumerable<T> source)
        {
            var list = source as IList<T> ?? new List<T>(source);
            if (list.Count == 0) return default(T);
            lock (_random)
            {
                return list[_random.Next(list.Count)];
            }
        }

        /// <summary>
        /// count different elements in random order; all of them when there are fewer.
        /// </summary>
        public static List<T> Random<T>(this IEnumerable<T> source, int count)
        {
            var rest = new List<T>(source);
            var result = new List<T>(Math.Min(count, rest.Count));
            lock (_random)
            {
                while (result.Count < count && rest.Count > 0)
                {
                    var index = _random.Next(rest.Count);
                    result.Add(rest[index]);
                    rest.RemoveAt(index);
                }
            }
            return result;
        }

        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
            }
        }

        public static List<TOut> ConvertAll<T, TOut>(this ReadOnlyCollection<T> source, Func<T, TOut> converter)
        {
            var result = new List<TOut>(source.Count);
            foreach (var item in source)
            {
                result.Add(converter(item));
            }
            return result;
        }

        public static RoleFlags ToFlag(this Role role)
        {
            return (RoleFlags) (1 << (int) role);
        }

        /// <summary>
        /// True when every role of flag is among flags.
        /// </summary>
        public static bool Contains(this RoleFlags flags, RoleFlags flag)
        {
            return (flags & flag) == flag;
        }

        /// <summary>
        /// A wait of this many seconds for a routine run by a RoutineScheduler.
        /// </summary>
        public static Coro Wait(this float seconds)
        {
            return WaitForSecondsCoro.Wait(seconds);
        }
    }
}
