/*
 * Reflection helpers that build objects from type-name strings, copy named numeric parameters onto
 * fields, and collect an object's state fields in a fixed order. Construction always goes through
 * Type.GetType and Activator.CreateInstance, and returns default(T) when the name does not
 * resolve. The state gatherers scan instance fields of any visibility, group them by Phase and
 * order each group by field name, so the result does not depend on the order reflection lists
 * fields in.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Globalization;
using GameCore.Data;
using UniRx;
namespace GameCore.Tools
{
    public static class ReflectionUtil
    {
        /// <summary>
        /// For each key, the first field whose ParamAttribute name equals it receives the float
        /// value, and keys with no such field are skipped. GetFields() without flags sees only
        /// public fields, and SetValue throws if the field cannot hold a float. Once a value is
        /// set, the field whose ParamCheckAttribute name matches the same key is set to true, so a
        /// bool field can record which parameters were supplied.
        /// </summary>
        public static void FillObjParams(object obj, Dictionary<string, float> dic)
        {
            var fields = obj.GetType().GetFields();
            foreach (var paramName in dic.Keys)
            {
                bool set = false;
                foreach (var field in fields)
                {
                    if (paramName == ParamAttribute.GetName(field))
                    {
                        field.SetValue(obj, dic[paramName]);
                        set = true;
                        break;
                    }
                }
                if (set)
                {
                    foreach (var field in fields)
                    {
                        if (paramName == ParamCheckAttribute.GetName(field))
                        {
                            field.SetValue(obj, true);
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Creates typeName with data as the single constructor argument, then applies parameters
        /// such as "speed=1.5, range=3". Spaces are removed, entries are split on commas with empty
        /// ones dropped, and each name=value pair sets the public field of that exact name. Names
        /// with no field are ignored. Values are parsed with the invariant culture, so "1.5" means
        /// one and a half under any locale.
        /// </summary>
        public static T Instantiate<T>(string typeName, object data, string parameters)
        {
            var type = Type.GetType(typeName);
            if (type == null) return default(T);

            var instance = (T) Activator.CreateInstance(type, data);
            parameters = parameters.Replace(" ", "");
            var paramsList = parameters.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            paramsList.ForEach( parameter =>
            {
                var splitted = parameter.Split('=');
                var field = type.GetField(splitted[0]);
                if (field == null) return;

                var val = float.Parse(splitted[1], CultureInfo.InvariantCulture);
                field.SetValue(instance, val);
            });
            return instance;
        }
        public static T Instantiate<T>(string typeName)
        {
            var type = Type.GetType(typeName);
            if (type == null) return default(T);

            return (T)Activator.CreateInstance(type);
        }
        /// <summary>
        /// Key 0 must hold the type name. It is removed from the caller's dictionary, and the
        /// remaining values, in the dictionary's enumeration order, become the constructor
        /// arguments. When the name does not resolve, the dictionary is left unchanged.
        /// </summary>
        public static T Instantiate<T>(Dictionary<byte, object> data)
        {
            var type = Type.GetType((string)data[0]);
            if (type == null) return default(T);

            data.Remove(0);
            return (T)Activator.CreateInstance(type, data.Values.ToArray());
        }
        /// <summary>
        /// Collects fields whose declared type is exactly TObjectField, not a subtype, and returns
        /// their values ordered by Phase ascending, then by field name. Example: fields b and a in
        /// phase 1 and c in phase 0 come out as c, a, b.
        /// </summary>
        public static List<TObjectField> GatherStateFieldsSortedByPhaseAndName<TObjectField>(object source)
        where TObjectField : IGameInstanceState
        {
            var type = source.GetType();
            List<Tuple<FieldInfo, TObjectField>> states = new List<Tuple<FieldInfo, TObjectField>>();
            List<TObjectField> result = new List<TObjectField>();
            var fields = type.GetFields(BindingFlags.Instance |
                                BindingFlags.NonPublic |
                                BindingFlags.Public);
            foreach(var field in fields)
            {
                if(field.FieldType == typeof(TObjectField))
                {
                    states.Add(new Tuple<FieldInfo, TObjectField>(field, (TObjectField)field.GetValue(source)));
                }
            }
            var states_by_phase = states.GroupBy(item=>item.Item2.Phase).ToList();
            states_by_phase.Sort((g1,g2)=>Math.Sign((int)g1.Key - (int)g2.Key));
            foreach(var g in states_by_phase)
            {
                var l = g.ToList();
                l.Sort( (p1,p2)=>string.Compare(p1.Item1.Name, p2.Item1.Name));
                foreach(var tuple in l)
                {
                    result.Add(tuple.Item2);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Uses the same ordering as the generic overload, but matches any field whose type
        /// implements IGameInstanceState. A field declared as the interface itself is not matched,
        /// because GetInterfaces does not return the type itself. Fields holding null are skipped.
        /// </summary>
        public static List<IGameInstanceState> GatherStateFieldsSortedByPhaseAndName(object source)
        {
            var type = source.GetType();
            List<Tuple<FieldInfo, IGameInstanceState>> states = new List<Tuple<FieldInfo, IGameInstanceState>>();
            List<IGameInstanceState> result = new List<IGameInstanceState>();

            foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                foreach (var inter in field.FieldType.GetInterfaces())
                {
                    if (inter == typeof(IGameInstanceState))
                    {
                        var statevalue = (IGameInstanceState)field.GetValue(source);
                        if (statevalue == null)
                        {
                            break;
                        }
                        // Only the first StateTargetAttribute is used. Its settings overwrite the
                        // state's target and update settings, so a state without the attribute
                        // keeps its own.
                        var customAttr = Attribute.GetCustomAttributes(field, typeof(StateTargetAttribute), false);
                        if (customAttr != null && customAttr.Length > 0)
                        {
                            var attr = (StateTargetAttribute)customAttr[0];
                            statevalue.TargetType = attr.TargetType;
                            statevalue.UpdateFrequency = attr.Frequency;
                            statevalue.UpdateRange = attr.Range;
                            statevalue.UseHistory = attr.UseHistory;
                            statevalue.UsedByInput = attr.UsedByInput;
                        }
                        states.Add(new Tuple<FieldInfo, IGameInstanceState>(field, statevalue));
                        break;
                    }
                }
            }

            var states_by_phase = states.GroupBy(item => item.Item2.Phase).ToList();
            states_by_phase.Sort((g1, g2) => Math.Sign((int)g1.Key - (int)g2.Key));


            int index = 0;
            foreach (var g in states_by_phase)
            {
                var l = g.ToList();
                l.Sort((p1, p2) => string.Compare(p1.Item1.Name, p2.Item1.Name));
                foreach (var tuple in l)
                {
                    // Indices run from 0 across all phases in the final order, so each state's
                    // index equals its position in the returned list.
                    tuple.Item2.SetIndex(index++);
                    result.Add(tuple.Item2);
                }
            }

            return result;
        }
        /// <summary>
        /// Unlike the state gatherers, this keeps reflection order and includes null field values.
        /// </summary>
        public static List<TObjectField> GatherObjectFields<TObjectField>(object source)
        where TObjectField : class
        {
            var type = source.GetType();
            List<TObjectField> result = new List<TObjectField>();
            foreach (var field in type.GetFields(BindingFlags.Instance |
                                BindingFlags.NonPublic |
                                BindingFlags.Public))
            {
                if (field.FieldType == typeof(TObjectField))
                {
                    result.Add((TObjectField)field.GetValue(source));
                }
            }
            return result;
        }
        
    }
}
