/*
 * One pipeline step; a null ValidacaoFn makes MensagemFn itself the check.
 */
using System;

namespace Enterprise.Validacoes
{
    public class DadosValidacao<T>
    {
        public Func<T, bool> ValidacaoFn { get; set; }
        public Func<T, string> MensagemFn { get; set; }
        public string CodigoErro { get; set; }
    }
}
