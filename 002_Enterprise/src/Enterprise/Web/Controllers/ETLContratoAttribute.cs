/*
 * Method-only attribute that carries one name string, Nome, fixed at construction.
 */
using System;

using Enterprise.Utils;

namespace Enterprise.Web.Controllers
{
    [AttributeUsage(AttributeTargets.Method)]

    public class ETLContratoAttribute : Attribute
    {
        public string Nome { get; }

        public ETLContratoAttribute(string nome)
        {
            Nome = nome;
        }
    }
}
