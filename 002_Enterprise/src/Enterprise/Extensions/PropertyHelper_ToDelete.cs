/*
 * Resolves dotted property paths by reflection and, for dynamic objects, through the C# runtime
 * binder. Property holds one resolved step: its PropertyInfo, the owning Source, the Value that
 * was read, and a Name and Type derived lazily. GetProperty walks the path one segment at a time
 * and stores each intermediate segment in a shared propertyGraph dictionary keyed by
 * "DeclaringType.segment". It reuses a stored value when the same key comes up again, and the
 * final Property carries that graph. GetPropertyValue returns only the final value.
 */
using System;
using GalraRo.Core.Extensions;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Text;
using Microsoft.CSharp.RuntimeBinder;

namespace GalraRo.Core.Reflection
{
    public class Property
    {
        private string _name;
        /// <summary>
        /// Name and Type fall back to PropertyInfo when unset or empty and keep the derived value,
        /// so a later change to PropertyInfo does not alter a result that was already derived.
        /// </summary>
        public string Name
        {
            set => _name = value;
            get
            {
                if (!string.IsNullOrEmpty(_name))
                {
                    return _name;
                }

                if (PropertyInfo != null)
                {
                    _name = PropertyInfo.Name;
                }

                return _name;
            }
        }

        public Dictionary<string, Property> PropertyGraph { get; set; }

        public global::System.Reflection.PropertyInfo PropertyInfo { get; set; }

        public object Source { get; set; }

        private Type _type;

        public Type Type
        {
            set => _type = value;
            get
            {
                if (_type != null)
                {
                    return _type;
                }

                if (PropertyInfo != null)
                {
                    _type = PropertyInfo.PropertyType;
                }

                return _type;
            }
        }

        public object Value { get; set; }
    }

    public class PropertyHelper
    {
        public static Property GetProperty(Object instance, string sufix, Dictionary<string, Property> propertyGraph = null)
        {
            Property member = null;

            // Dynamic objects skip path walking: the whole sufix is passed as one member name, and
            // Name is set to the value's type name, not the member name; a null value leaves both
            // Name and Type null.
            if (instance is IDynamicMetaObjectProvider dynamicObj)
            {
                var valorDinamico = GetPropertyValue(dynamicObj, sufix);
                var tipo = valorDinamico?.GetType();
                return new Property { Name = tipo?.Name, Type = tipo, Source = instance, Value = valorDinamico };
            }

            if (!string.IsNullOrEmpty(sufix))
            {
                var fields = sufix.Split('.');
                if (fields.Length > 0)
                {
                    var fieldName = fields[0];
                    var separator = string.Empty;
                    StringBuilder nextFields = new StringBuilder();

                    for (int i = 0; i < fields.Length; i++)
                    {
                        if (i > 0)
                        {
                            nextFields.Append(separator + fields[i]);
                            if (separator.Length == 0)
                                separator = ".";
                        }
                    }
                    // A non-empty list is replaced by its first item, and the path continues on
                    // that item.
                    if (instance is IList list)
                    {
                        if (list.Count > 0)
                        {
                            instance = list[0];
                        }
                    }

                    var instanceType = instance.GetType();
                    global::System.Reflection.PropertyInfo memberType = null;
                    try
                    {
                        // The plain lookup finds public instance or static properties; if it
                        // returns null, the second lookup adds non-public instance ones. If either
                        // lookup throws, for example on an ambiguous name, only the base type's
                        // public lookup is tried.
                        memberType = instanceType.GetProperty(fieldName) ?? instanceType.GetProperty(fieldName, global::System.Reflection.BindingFlags.Instance | global::System.Reflection.BindingFlags.Public | global::System.Reflection.BindingFlags.NonPublic | global::System.Reflection.BindingFlags.GetProperty);
                    }
                    catch
                    {
                        if (instanceType.BaseType != null)
                        {
                            try
                            {
                                memberType = instanceType.BaseType.GetProperty(fieldName);
                            }
                            catch
                            {
                                memberType = null;
                            }
                        }
                    }

                    if (memberType == null)
                    {
                        return null;
                    }

                    // For a property Cliente declared on Pedido the key is "Pedido.Cliente", so
                    // properties with the same name on different types stay apart.
                    var propertyKey = memberType.DeclaringType != null ? memberType.DeclaringType.Name + "." + fieldName : fieldName;
                    var cachedProperty = propertyGraph != null && propertyGraph.ContainsKey(propertyKey) ? propertyGraph[propertyKey] : null;
                    // A cached entry is used only when its Value is non-null; otherwise the
                    // property is read from the instance.
                    var memberInstance = cachedProperty?.Value ?? memberType.GetValue(instance, null);
                    // The graph is created at most once here and then passed down the recursion,
                    // so every level writes into the same dictionary.
                    propertyGraph = propertyGraph ?? new Dictionary<string, Property>();

                    // Only segments followed by more path are recorded, and a later visit to the
                    // same key replaces the earlier entry; for "Cliente.Nome" on a Pedido, the
                    // graph gets "Pedido.Cliente" but not Nome.
                    if (nextFields.Length > 0)
                    {
                        var partial = new Property { Name = fieldName, PropertyInfo = memberType, Value = memberInstance, Type = memberInstance?.GetType() };
                        if (!propertyGraph.ContainsKey(propertyKey))
                        {
                            propertyGraph.Add(propertyKey, partial);
                        }
                        else
                        {
                            propertyGraph[propertyKey] = partial;
                        }
                    }

                    if (nextFields.Length > 0 && memberInstance != null)
                    {
                        member = GetProperty(memberInstance, nextFields.ToString(), propertyGraph);
                    }
                    else
                    {
                        member = new Property { PropertyInfo = memberType, Source = instance, Value = memberInstance, PropertyGraph = propertyGraph };
                    }
                }
            }

            return member;
        }

        /// <summary>
        /// Builds the get-member operation the C# compiler would emit for o.member. The object's
        /// meta object binds a GetMember binder, and the resulting expression goes into a block
        /// that defines CallSiteBinder.UpdateLabel, which the binding rules may jump to. The lambda
        /// is then compiled and invoked on o, and a new delegate is compiled on every call.
        /// </summary>
        public static object GetPropertyValue(IDynamicMetaObjectProvider o, string member)
        {
            if (o == null)
            {
                throw new ArgumentNullException("o");
            }

            if (member == null)
            {
                throw new ArgumentNullException("member");
            }

            var type = o.GetType();
            var mo = o as IDynamicMetaObjectProvider;
            if (mo != null)
            {
                var parameter = Expression.Parameter(typeof(object));
                var metaObject = mo.GetMetaObject(parameter);

                var getMemberBinder =
                    (GetMemberBinder)Binder.GetMember(CSharpBinderFlags.None, member, type,
                        new[] { CSharpArgumentInfo.Create(CSharpArgumentInfoFlags.None, null) });

                var getMemberMetaObject = metaObject.BindGetMember(getMemberBinder);

                var finalMetaObject = Expression.Block(
                    Expression.Label(CallSiteBinder.UpdateLabel),
                    getMemberMetaObject.Expression
                );

                var lambda = Expression.Lambda(finalMetaObject, parameter);

                var del = lambda.Compile();

                return del.DynamicInvoke(o);
            }

            return
                o.GetType()
                    .GetProperty(
                        member,
                        global::System.Reflection.BindingFlags.Instance |
                        global::System.Reflection.BindingFlags.Public)
                    .GetValue(
                        o,
                        null);
        }

        /// <summary>
        /// Returns null both when the path does not resolve and when the final value is null.
        /// </summary>
        public static Object GetPropertyValue(Object instance, string sufix)
        {
            object value = null;
            var member = GetProperty(instance, sufix);
            if (member != null)
            {
                value = member.Value;
            }

            return value;
        }
    }
}
