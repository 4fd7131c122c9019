/*
 * Holds one budgeted item: int fields named Unidade, Categoria, Insumo, Fornecedor and Pesquisa,
 * plus optional cost and sale figures. It does not derive from BaseTabela, so no default-value
 * hook runs. Unset strings stay null and non-nullable ints start at 0.
 */
namespace Enterprise.Models
{

    public class ItemOrcado
    {
        public int Unidade { get; set; }
        public int Categoria { get; set; }
        public int Insumo { get; set; }
        public int RItemOrcado { get; set; }
        public int OrcamentoProjeto { get; set; }
        public int Fornecedor { get; set; }
        public int Pesquisa { get; set; }
        public string? Nome { get; set; }
        public string? Codigo { get; set; }
        public string? Observacao { get; set; }
        public decimal? Quantidade { get; set; }
        public string? Ordem { get; set; }
        public decimal? CustoSugerido { get; set; }
        public decimal? Custo { get; set; }
        public int? CustoDireto { get; set; }
        public decimal? VendaSugerida { get; set; }
        public decimal? VendaFinal { get; set; }
        public int? FornecedorOBR { get; set; }
        public int Oid { get; set; }
        public int? Coletar { get; set; }

    }

}
