using System;

namespace Enterprise.Fox.Attributes
{
    /// <summary>
    /// Marca uma classe chamada pelo programa FoxPro. <see cref="Nome"/> é o nome (em minúsculas) pelo qual o
    /// lado FoxPro conhece a classe.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false, Inherited = false)]
    public sealed class FoxClassAttribute : Attribute
    {
        public string Nome { get; }

        public FoxClassAttribute(string nome)
        {
            Nome = nome;
        }
    }
}
