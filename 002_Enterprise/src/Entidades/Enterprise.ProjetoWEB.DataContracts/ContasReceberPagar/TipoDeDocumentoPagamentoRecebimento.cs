/*
 * Payment and receipt document kinds pinned to fixed integers that are neither sequential nor
 * declared in ascending order, e.g. CreditoDevolucao 8023 follows FundoDeCaixaFechamento 34184.
 */
namespace Enterprise
{
    public enum TipoDeDocumentoPagamentoRecebimento
    {
        Cheque = 11054,
        AutorizacaoDeDebitoCredito = 11055,
        Devolucao = 16550,
        Eletronico = 16993,
        ChequeDeTerceiros = 31480,
        FundoDeCaixaFechamento = 34184,
        CreditoDevolucao = 8023,
        Dinheiro = 11056,
        PagamentoDevolucao = 34290,
        CarteCredito = 36920,
        PIX = 39615
    }
}
