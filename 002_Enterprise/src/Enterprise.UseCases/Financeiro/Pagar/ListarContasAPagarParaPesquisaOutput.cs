/*
 * Holds one row of an accounts-payable search result, with branch and supplier given as display
 * text instead of ids.
 */
using Enterprise.UseCases.Financeiro.Contratos;

namespace Enterprise.UseCases.Financeiro.Pagar
{
    public record ListarContasAPagarParaPesquisaOutput
    {
        public int Oid { get; set; }
        public string Numero { get; set; }
        public DateTime Emissao { get; set; }
        public DateTime Chegada { get; set; }
        public DateTime Vencimento { get; set; }
        public decimal Valor { get; set; }
        public string Filial { get; set; }
        public string Fornecedor { get; set; }
    }
}
