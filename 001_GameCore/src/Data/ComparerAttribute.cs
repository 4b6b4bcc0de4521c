using System;

namespace GameCore.Data
{
    /// <summary>
    /// Registers the marked class as the comparer of type (see Comparers.Get).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class ComparerAttribute : Attribute
    {
        public readonly Type Type;

        public ComparerAttribute(Type type)
        {
            Type = type;
        }
    }
}
