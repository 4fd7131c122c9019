/*
 * Reflection helpers for creating instances from Type objects or type names, and for testing how
 * types relate. The creation paths end in Activator.CreateInstance through GetInstance(Type,
 * params object[]), and passing no constructor arguments selects the parameterless constructor.
 * Creation by name resolves the type either from a "Type, Assembly" pair or through Type.GetType,
 * and returns null when no type is found.
 */
using System;
using System.Linq;
using System.Reflection;

namespace GalraRo.Core.Reflection
{
    public static class TypeHelper
    {
        /// <summary>
        /// Throws, as GetGenericTypeDefinition does, when the instance's type is not generic.
        /// </summary>
        public static Type GetGenericType(this Object instance)
        {
            return instance.GetType().GetGenericTypeDefinition();
        }

        public static T GetInstance<T>()
        {
            return GetInstance<T>(typeof(T));
        }

        public static T GetInstance<T>(Type type)
        {
            var result = GetInstance(type);
            var convertedResult = default(T);

            if (result != null)
            {
                // A null result leaves default(T); a non-null result of an incompatible type
                // throws InvalidCastException.
                convertedResult = (T)result;
            }

            return convertedResult;
        }

        public static Object GetInstance(this Type type, params object[] ctorParams)
        {
            return Activator.CreateInstance(type, ctorParams);
        }
        public static Object GetInstance(this Type type)
        {
            // Passing null as the argument array makes Activator use the parameterless
            // constructor.
            return type.GetInstance(null);
        }

        /// <summary>
        /// Returns default(T) unless the named type exists in the assembly and implements an
        /// interface whose FullName matches interfaceType's.
        /// </summary>
        public static T GetInstance<T>(string assemblyName, string typeName, Type interfaceType)
        {
            T instance = default;

            var assembly = Assembly.Load(assemblyName);

            if (assembly != null)
            {
                var type = assembly.GetType(typeName);

                if (type != null)
                {
                    var interfaceImplementedType = type.GetInterface(interfaceType.FullName);
                    if (interfaceImplementedType != null)
                    {
                        instance = (T)GetInstance(type);
                    }
                }
            }

            return instance;
        }

        public static object GetInstanceFromTypeName(string typeName)
        {
            return GetInstanceFromTypeName(typeName, null);
        }

        public static T GetInstanceFromTypeName<T>(string typeName)
        {
            return (T)GetInstanceFromTypeName(typeName);
        }

        public static object GetInstanceFromTypeName(string typeName, params object[] ctorParams)
        {
            // Exactly one comma is read as "Namespace.Type, AssemblyName"; a full
            // assembly-qualified name with version and culture has more commas and goes straight
            // to Type.GetType.
            var splittedAssemblyQualifiedName = typeName.Split(',');
            Type type = null;
            if (splittedAssemblyQualifiedName.Length == 2)
            {
                var assembly = AssemblyHelper.GetAssemblyByName(splittedAssemblyQualifiedName[1].Trim());
                // An assembly that cannot be found ends the lookup with null, without trying
                // Type.GetType.
                if (assembly == null)
                {
                    return null;
                }
                type = assembly.GetType(splittedAssemblyQualifiedName[0].Trim());
            }

            if (type == null)
            {
                type = Type.GetType(typeName);
            }

            if (type == null)
            {
                return null;
            }

            return type.GetInstance(ctorParams);
        }

        /// <summary>
        /// Interfaces are compared by FullName, so a match does not need the same Type object.
        /// </summary>
        public static bool Implements(this Object instance, Type interfaceType)
        {
            return instance.GetType().GetInterfaces().Where(i => i.FullName == interfaceType.FullName).Count() > 0;
        }

        public static bool IsExtends(this Object instance, Type requiredType)
        {
            return instance.GetType().IsExtends(requiredType);
        }

        public static bool IsExtends(this Type type, Type requiredType)
        {
            // For a generic type, only its generic arguments are tested, recursively; for
            // List<Cliente> the result is whether requiredType is assignable from Cliente, or from
            // any argument nested inside it.
            if (type.IsGenericType)
            {
                var arguments = type.GetGenericArguments();
                if (arguments.Count() == 0)
                {
                    return false;
                }

                foreach (var argumentType in arguments)
                {
                    if (requiredType.IsAssignableFrom(argumentType))
                    {
                        return true;
                    }
                    else
                    {
                        if (IsExtends(argumentType, requiredType))
                        {
                            return true;
                        }
                    }
                }
            }
            else
            {
                return requiredType.IsAssignableFrom(type);
            }

            return false;
        }

        /// <summary>
        /// A null instance gives false.
        /// </summary>
        public static bool IsInstanceOf(this Object instance, Type requiredType)
        {
            return requiredType.IsInstanceOfType(instance);
        }
    }
}
