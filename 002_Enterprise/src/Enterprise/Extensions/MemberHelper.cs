/*
 * Resolves dotted member paths such as "Cliente.Endereco.Cidade" against live objects by
 * reflection, reading and writing properties or fields. GetMember does the walking: it resolves
 * the first segment, reads its value and recurses on that value with the rest of the path. It
 * returns a Member that pairs the last MemberInfo with the object that owns it and its value.
 * GetValue, SetValue, Exists and GetReturnedType all go through GetMember and treat a null result
 * as a path that was not found.
 */
using System;
using GalraRo.Core.Extensions;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Text;

namespace GalraRo.Core.Reflection
{
    public static class MemberHelper
    {
        public static bool Exists(object instance, string memberName)
        {
            var member = GetMember(instance, memberName);
            return member != null;
        }
        /// <summary>
        /// The instance must not be null. An empty or null path returns null, and so does a first
        /// segment that no lookup finds.
        /// </summary>
        public static Member GetMember(this Object instance, string sufix)
        {
            Member member = null;
            if (!string.IsNullOrEmpty(sufix))
            {
                // For "A.B.C", fieldName is "A" and the loop rebuilds "B.C" into nextFields; the
                // dot separator is added only from the second appended segment on.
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

                    // A non-empty list is replaced by its first element, so the path is read on
                    // the first item; an empty list is searched as the list itself.
                    if (instance is IList list)
                    {
                        if (list.Count > 0)
                        {
                            instance = list[0];
                        }
                    }

                    var instanceType = instance.GetType();
                    MemberInfo memberType = null;
                    try
                    {
                        memberType = instanceType.GetMemberFromType(fieldName);
                    }
                    catch
                    {
                        // If the lookup throws, the base type is tried with a default public
                        // lookup, and a second failure leaves memberType null.
                        if (instanceType.BaseType != null)
                        {
                            try
                            {
                                memberType = instanceType.BaseType.GetMember(fieldName).FirstOrDefault();
                            }
                            catch
                            {
                                memberType = null;
                            }
                        }
                    }

                    if (memberType != null)
                    {
                        var memberInstance = memberType.GetValue(instance);

                        // Recursion stops when the path ends or when an intermediate value is
                        // null; in the second case the Member describes that intermediate segment,
                        // so for "A.B" with A null the result describes A.
                        if (nextFields.Length > 0 && memberInstance != null)
                        {
                            member = GetMember(memberInstance, nextFields.ToString());
                        }
                        else
                        {
                            member = new Member { Info = memberType, Source = instance, Value = memberInstance };
                        }
                    }
                }
            }
            return member;
        }

        /// <summary>
        /// GetMember with NonPublic does not return private members declared on base types, so when
        /// nothing matches, the lookup climbs BaseType until a member is found or no base type
        /// remains, then returns null.
        /// </summary>
        public static MemberInfo GetMemberFromType(this Type type, string memberName)
        {
            var member = type.GetMember(memberName, BindingFlags.Public |
                                                    BindingFlags.NonPublic |
                                                    BindingFlags.Instance |
                                                    BindingFlags.Static |
                                                    BindingFlags.FlattenHierarchy)
                .FirstOrDefault();

            if (member == null && type.BaseType != null)
            {
                member = type.BaseType.GetMemberFromType(memberName);
            }

            return member;
        }

        /// <summary>
        /// Only properties and fields have a returned type; methods, events and other members give
        /// null.
        /// </summary>
        public static Type GetReturnedType(this MemberInfo member)
        {
            switch (member)
            {
                case PropertyInfo propertyInfo:
                    return propertyInfo.PropertyType;
                case FieldInfo fieldInfo:
                    return fieldInfo.FieldType;
                default:
                    return null;
            }
        }

        public static Type GetReturnedType(this object instance, string memberName)
        {
            Member member = instance.GetMember(memberName);
            if (member == null)
            {
                return null;
            }

            return member.Info.GetReturnedType();
        }

        public static Object GetValue(this object instance, string sufix)
        {
            return GetValue(instance, sufix, null);
        }

        /// <summary>
        /// defaultValue is returned only when the path does not resolve; a resolved member that
        /// holds null returns null.
        /// </summary>
        public static Object GetValue(this object instance, string sufix, object defaultValue)
        {
            Member value = instance.GetMember(sufix);
            if (value == null)
            {
                return defaultValue;
            }

            return value.Value;
        }

        public static bool IsCollection(this MemberInfo member)
        {
            return member.DeclaringType.Implements(typeof(IList)) ||
                   member.DeclaringType.Implements(typeof(ICollection)) ||
                   member.DeclaringType.Implements(typeof(IEnumerable));
        }

        public static void SetValue(this object instance, string memberName, object value)
        {
            Member member = instance.GetMember(memberName);
            if (member == null)
            {
                return;
            }

            // Writes on Source, the object that owns the last segment, so "A.B" sets B on the
            // current value of A; an unresolved path is silently ignored.
            member.Info.SetValue(member.Source, value);
        }

        /// <summary>
        /// Members other than properties and fields are left untouched.
        /// </summary>
        public static void SetValue(this MemberInfo member, object instance, object value)
        {
            if (member is PropertyInfo info)
            {
                info.SetValue(instance, value, null);
            }
            else if (member is FieldInfo field)
            {
                field.SetValue(instance, value);
            }
        }
    }
}
