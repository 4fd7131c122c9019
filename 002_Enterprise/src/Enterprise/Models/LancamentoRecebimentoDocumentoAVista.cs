/*
 * Receipt posting for an order, with emitter name and CPF/CNPJ, bank, agency and account, and
 * check number and barcode. It also holds cash box, ledger account and document Oids, amount,
 * currency, dates and branch, and is linked to a VendaRegistradaCaixa.
 */
using System;

namespace Enterprise.Models
{
    public class LancamentoRecebimentoDocumentoAVista
    {
        public int Id { get; set; }
        public string NomeEmitente { get; set; }
        public int NumeroOrdem { get; set; }
        public string NumeroBanco { get; set; }
        public string NumeroAgencia { get; set; }
        public string NumeroConta { get; set; }
        public int OidCaixa { get; set; }
        public int OidContaContabil { get; set; }
        public int OidDocumento { get; set; }
        public string NumeroDocumentoPagamento { get; set; }
        public string Historico { get; set; }
        public string IntegracaoCentroCusto { get; set; }
        public string Tpo { get; set; }
        public DateTime? DataLancamento { get; set; }
        public string Moeda { get; set; }
        /// <summary>
        /// ValorLancamento is a double, while ImpoGer and QuantidadeParcelas are decimal, so
        /// arithmetic mixing them needs an explicit conversion.
        /// </summary>
        public double ValorLancamento { get; set; }
        public string TipoLancamento { get; set; }
        public string CpfCnpjEmitente { get; set; }
        public string CodigoBarraCheque { get; set; }
        public string NumeroCheque { get; set; }
        /// <summary>
        /// Integrado, Provisionado and Atualizado are bool?, so null is a third state apart from
        /// false.
        /// </summary>
        public bool? Integrado { get; set; }
        public DateTime? DataDisponibilidade { get; set; }
        public int Codigo { get; set; }
        public string Filial { get; set; }
        public bool? Provisionado { get; set; }
        public string NumeroDocumento { get; set; }
        public bool? Atualizado { get; set; }
        public string NumeroOrdemRegistroFilial { get; set; }
        public decimal ImpoGer { get; set; }
        public int NumeroPedido { get; set; }
        public decimal QuantidadeParcelas { get; set; }
        public string CodUtil { get; set; }
        public int NumeroOrdemDevolucao { get; set; }
        public int OidPrevisaoPedido { get; set; }
        public int OidRecebimentoDeTerceiros { get; set; }
        public VendaRegistradaCaixa VendaRegistradaCaixa { get; set; }
    }
}
