/*
 * Tags a class with a report code; Utils.ObterClasseENamespacePorCodigoRelatorio finds the class
 * by an exact match on that code.
 */
using System;

namespace Enterprise.Datasets.Lib
{
    [AttributeUsage(AttributeTargets.Class,
                    AllowMultiple = false)]
    public class RelatorioAttribute : Attribute
    {
        public string Codigo { get; }

        public RelatorioAttribute(string codigo)
        {
            Codigo = codigo;
        }
    }
}
