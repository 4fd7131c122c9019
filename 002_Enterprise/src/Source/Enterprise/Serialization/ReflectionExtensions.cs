using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace GalraRo.Core.Extensions
{
    public static class ReflectionExtensions
    {
        /// <summary>
        /// Busca a informação de um membro na classe do tipo especificado ou em classes base.
        /// </summary>
        /// <param name="type">Tipo do objeto a ser inspecionado.</param>
        /// <param name="memberName">Nome do membro a ser pesquisado.</param>
        /// <returns>Retorna o objeto com informamções especificas para o membro inspecionado.</returns>
        public static MemberInfo GetMemberInfo(this Type type, string memberName)
        {
            // Includes non-public members. GetMember with Instance does not return private members
            // of base classes, so the search recurses into each base type and stops before object;
            // FlattenHierarchy affects static members only. With overloads, only the first match
            // is returned. Returns null when nothing is found.
            var memberInfo = type
                                .GetMember(memberName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.FlattenHierarchy)
                                .FirstOrDefault();

            return (memberInfo ?? ((type.BaseType != null) && (type.BaseType != typeof(object)) ? GetMemberInfo(type.BaseType, memberName) : null));
        }

        /// <summary>
        /// Retorna o valor do objeto de informação especificado.
        /// </summary>
        /// <param name="memberInfo">Objeto de informação do membro a ser retornado.</param>
        /// <param name="instance">Objeto sobre o qual recuperar o valor.</param>
        /// <returns>O valor do membro em instance.</returns>
        public static object GetValue(this MemberInfo memberInfo, object instance)
        {
            // Only properties and fields are read. Any other member kind, or a null memberInfo,
            // gives null.
            if (memberInfo is PropertyInfo)
            {
                var propertyInfo = memberInfo as PropertyInfo;
                return propertyInfo.GetValue(instance, null);
            }
            else if (memberInfo is FieldInfo)
            {
                var fieldInfo = memberInfo as FieldInfo;
                return fieldInfo.GetValue(instance);
            }

            return null;
        }

        /// <summary>
        /// Atribui um valor ao membro especificado através do objeto de informação de membro.
        /// </summary>
        /// <param name="memberInfo">Objeto de informação do membro a ser atribuído.</param>
        /// <param name="instance">Objeto que contém o membro cujo objeto de informação do membro será atribuído.</param>
        /// <param name="value">O valor a ser atribuído ao membro.</param>
        public static void SetValue(this MemberInfo memberInfo, object instance, object value)
        {
            // Other member kinds are ignored without error.
            if (memberInfo is PropertyInfo)
            {
                var propertyInfo = memberInfo as PropertyInfo;
                propertyInfo.SetValue(instance, value, null);
            }
            else if (memberInfo is FieldInfo)
            {
                var fieldInfo = memberInfo as FieldInfo;

                fieldInfo.SetValue(instance, value);
            }
        }
    }
}
