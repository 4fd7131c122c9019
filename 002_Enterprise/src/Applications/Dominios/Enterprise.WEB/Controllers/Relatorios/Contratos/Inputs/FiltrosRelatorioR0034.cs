/*
 * Filter input by class, branches, products, suppliers, availabilities and note Tpos over an
 * optional period, with many string options for printing and paging. It shares most of its
 * properties with FiltrosRelatorioR0035, but takes a list of branch codes instead of a single one.
 * It also adds options for consolidation, per-branch stock quantities with or without decimals,
 * and ordering.
 */
namespace Enterprise.UseCases.CentralDeRelatorios.Filtros.Contratos.Inputs
{
    public class FiltrosRelatorioR0034
    {
        public string ClasseProduto { get; set; } = default!;
        public string CondicaoListarApenasItensQuantidadeDisponivel { get; set; } = default!;
        public string Consolidado { get; set; } = default!;
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public string DeduzirQuantidadeReservada { get; set; } = default!;
        public string EmitirCodFabricanteNoLugarDoCodReferencia { get; set; } = default!;
        public string ImprimirApenasProdutosMovimentadosPorSaida { get; set; } = default!;
        public string ImprimirDescricaoLonga { get; set; } = default!;
        public string ImprimirQuantidadeEstoqueFiliais { get; set; } = default!;
        public string ImprimirTextoTecnicoOuDescricaoProduto { get; set; } = default!;
        public string[] ListaCodigoFiliais { get; set; } = default!;
        public string[] ListaCodigoProduto { get; set; } = default!;
        public int[] ListaDisponibilidades { get; set; } = default!;
        public int[] ListaFornecedores { get; set; } = default!;
        public string[] ListaTpoNota { get; set; } = default!;
        /// <summary>
        /// Decimal threshold whose condition is named by
        /// CondicaoListarApenasItensQuantidadeDisponivel; it is 0 when not supplied, and default!
        /// has no effect on a value type.
        /// </summary>
        public decimal ListarApenasItensQuantidadeDisponivel { get; set; } = default!;
        /// <summary>
        /// Ordering is held as a string here, whereas other filters use an enum.
        /// </summary>
        public string OrdenarCodigoOuDescricao { get; set; } = default!;
        public string PaginarPorFornecedor { get; set; } = default!;
        public string RemoverCasasDecimaisDoEstoqueFiliais { get; set; } = default!;
        public string Status { get; set; } = default!;
        public string SomenteMovimentados { get; set; } = default!;
    }
}
