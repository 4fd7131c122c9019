/*
 * One entry posted against a term receivable document: it holds the Oid keys of the document, cash
 * and receivable plus a ContaAReceber navigation, and DataLancamento may be null.
 */
using System;

namespace Enterprise.Models
{
    public class LancamentoRecebimentoDocumentoAPrazo
    {
        public int Id { get; set; }
        public DateTime? DataLancamento { get; set; }
        public int OidDocumento { get; set; }
        public string Filial { get; set; }
        public string Historico { get; set; }
        public int OidCaixa { get; set; }
        public int OidContaReceber { get; set; }
        public string Tpo { get; set; }
        public decimal ValorLancamento { get; set; }
        public ContaAReceber ContaAReceber { get; set; }
    }
}
