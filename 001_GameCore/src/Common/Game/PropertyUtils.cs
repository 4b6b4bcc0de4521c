/*
 * Builds, for an interface type, an array of delegates that read each property whose type
 * implements ICell. It covers that interface and every interface it inherits. The result is cached
 * per interface type under a lock and returned as the same array to every later caller.
 * PlayerSkills passes these getters when it maps skills to a property interface.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using GameCore.Data;

namespace GameCore.Common.Game
{
    public static class PropertyUtils
    {
        private static object sync = new object();

        /// <summary>
        /// Maps an interface type to its Func&lt;object, ICell&gt;[] result, stored as object.
        /// </summary>
        private static Dictionary<Type, object> _typedGetters = new Dictionary<Type, object>();
        public static Func<object, ICell>[] GetInterfacesCellProperties<TPropertyInterface>(Level level = null)
        {
            lock (sync)
            {
                // A cache hit returns the shared array; callers must not modify it.
                if (_typedGetters.ContainsKey(typeof(TPropertyInterface)))
                    return (Func<object, ICell>[])_typedGetters[typeof(TPropertyInterface)];

                var getters = new List<Func<object, ICell>>();
                FillInterfaceCellPropertiesGetters(typeof(TPropertyInterface), getters, level);

                var resultGetters = new Func<object, ICell>[getters.Count];
                var index = 0;
                foreach (var getter in getters)
                {
                    resultGetters[index++] = getter;
                }

                _typedGetters.Add(typeof(TPropertyInterface), resultGetters);
                return resultGetters;
            }
        }

        /// <param name="type">Type Interface </param>
        private static void FillInterfaceCellPropertiesGetters(Type type, List<Func<object, ICell>> getters, Level level)
        {
            // The recursive calls below take the lock again while already holding it; this works
            // because C# lock is reentrant on the same thread.
            lock (sync)
            {
                var thisTypeProperties = type.GetProperties();
                for (var i = 0; i < thisTypeProperties.Length; i++)
                {
                    var thisProperty = thisTypeProperties[i];
                    // A property matches only if ICell appears among its type's interfaces. Since
                    // GetInterfaces does not include the type itself, a property declared exactly
                    // as ICell is not matched.
                    var propertyInterfaces = thisProperty.PropertyType.GetInterfaces();
                    for (var j = 0; j < propertyInterfaces.Length; j++)
                    {
                        var thisPropertyInterface = propertyInterfaces[j];
                        if (thisPropertyInterface != typeof(ICell)) continue;
                        // thisProperty is declared inside the loop body, so each delegate captures
                        // its own property. Each call reads it through reflection.
                        getters.Add(source => (ICell)thisProperty.GetValue(source, null));
                        break;
                    }
                }

                var typeInterfaces = type.GetInterfaces();
                for (var i = 0; i < typeInterfaces.Length; i++)
                {
                    var thisTypeInterface = typeInterfaces[i];
                    if (Array.Exists(typeInterfaces, t => t != thisTypeInterface && thisTypeInterface.IsAssignableFrom(t))) continue;
                    FillInterfaceCellPropertiesGetters(thisTypeInterface, getters, level);
                }
            }
        }
    }
}
