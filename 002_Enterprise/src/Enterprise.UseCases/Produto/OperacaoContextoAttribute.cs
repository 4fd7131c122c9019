using System;

namespace Enterprise.Utils
{
    /// <summary>
    /// Contexto (área de negócio) de uma operação/caso de uso.
    /// </summary>
    public enum Operacoes
    {
        Produto
    }

    /// <summary>
    /// Marca o caso de uso (ou a sua interface) com o contexto de operação a que pertence.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface, Inherited = false)]
    public sealed class OperacaoContextoAttribute : Attribute
    {
        public OperacaoContextoAttribute(Operacoes operacao)
        {
            Operacao = operacao;
        }

        public Operacoes Operacao { get; }
    }
}
