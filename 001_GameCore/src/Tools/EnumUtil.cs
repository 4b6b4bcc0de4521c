using System;

namespace GameCore.Tools
{
    public static class EnumUtil
    {
        /// <summary>
        /// Every value of the enum T, in order of value.
        /// </summary>
        public static T[] GetValues<T>()
        {
            return (T[]) Enum.GetValues(typeof(T));
        }
    }
}
