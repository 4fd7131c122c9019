using System;

namespace Enterprise.ProjetoWeb.Core
{
    /// <summary>
    /// Valor textual (e descrição) de um item de enum, gravado no banco no lugar do número.
    /// Lido por GalraRo.Core.EnumHelper.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
    public class StringValueAttribute : Attribute
    {
        public string Value { get; set; }

        public string Description { get; set; }

        public StringValueAttribute()
        {
        }

        public StringValueAttribute(string value)
        {
            Value = value;
        }

        public StringValueAttribute(string value, string description)
        {
            Value = value;
            Description = description;
        }
    }
}
