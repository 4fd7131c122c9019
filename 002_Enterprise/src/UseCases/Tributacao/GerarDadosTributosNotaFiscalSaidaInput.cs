/*
 * Mutable input record holding an order number and an operation code that defaults to "E".
 */
using System;

namespace Enterprise.UseCases.Tributacao
{
    public record GerarDadosTributosNotaFiscalSaidaInput
    {
        public int NumeroOrdem { get; set; }
        public String Operacao { get; set; } = "E";
    }
}
