using System;

namespace Enterprise.Fox.Attributes
{
    /// <summary>
    /// Marca um método de uma classe <see cref="FoxClassAttribute"/> que o programa FoxPro chama.
    /// Sem nome, o lado FoxPro usa o próprio nome do método.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = false)]
    public sealed class FoxMethodAttribute : Attribute
    {
        public string Nome { get; }

        public FoxMethodAttribute(string nome = null)
        {
            Nome = nome;
        }
    }
}
