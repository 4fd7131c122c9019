/*
 * Result shape for the RE identification listing. PAFNFCeListarIdentificacaoRE fills Identificacao
 * with one IdentificacaoREOutput per query row. Every text field defaults to an empty string, and
 * ValorTotalRE is parsed to decimal.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.OperadorCaixa
{
    public record PAFNFCeListarIdentificacaoREOutput
    {
        public List<IdentificacaoREOutput> Identificacao { get; set; }
    }

    public record IdentificacaoREOutput
    {
        public string OrigemDaRE { get; set; }
        public string StatusDaRE { get; set; }
        public string NumeroCRE { get; set; }
        public string NumeroDAV { get; set; }
        public string PreVenda { get; set; }
        public string IdentificacaoPedido { get; set; }
        public decimal ValorTotalRE { get; set; }
    }
}
