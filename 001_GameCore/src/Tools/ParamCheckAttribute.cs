using System;
using System.Reflection;

namespace GameCore.Tools
{
    /// <summary>
    /// Marks the bool field that is set to true when the named config parameter was given (see
    /// ReflectionUtil.FillObjParams).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ParamCheckAttribute : Attribute
    {
        public readonly string Name;

        public ParamCheckAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The parameter name the field checks, or null when it has none.
        /// </summary>
        public static string GetName(FieldInfo field)
        {
            var attribute = (ParamCheckAttribute) GetCustomAttribute(field, typeof(ParamCheckAttribute));
            return attribute != null ? attribute.Name : null;
        }
    }
}
