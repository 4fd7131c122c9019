using System;
using System.Linq;
using System.Reflection;

namespace GalraRo.Core
{
    /// <summary>
    /// Leitura de atributos declarados em membros (campos de enum, propriedades...).
    /// </summary>
    public static class AttributeHelper
    {
        /// <summary>
        /// Obtém o primeiro atributo do tipo <typeparamref name="T"/> declarado no membro, ou null se não houver.
        /// </summary>
        public static T GetAttribute<T>(MemberInfo member) where T : Attribute
        {
            if (member == null)
                return null;

            return member.GetCustomAttributes(typeof(T), false).OfType<T>().FirstOrDefault();
        }
    }
}
