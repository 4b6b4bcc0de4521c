using System;
using System.Reflection;

namespace GameCore.Tools
{
    /// <summary>
    /// Names the config parameter a field is filled from (see ReflectionUtil.FillObjParams).
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class ParamAttribute : Attribute
    {
        public readonly string Name;

        public ParamAttribute(string name)
        {
            Name = name;
        }

        /// <summary>
        /// The parameter name of the field, or null when it has none.
        /// </summary>
        public static string GetName(FieldInfo field)
        {
            var attribute = (ParamAttribute) GetCustomAttribute(field, typeof(ParamAttribute));
            return attribute != null ? attribute.Name : null;
        }
    }
}
