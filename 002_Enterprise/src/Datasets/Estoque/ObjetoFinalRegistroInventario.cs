/*
 * Holds one inventory register row with its tax rate, product class, tax classification and
 * line-type text. It shares the derived quantity and the null-by-default prices of the
 * per-warehouse row. It adds its own class fields to the internal auxiliary columns.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;

namespace Enterprise.Datasets.Estoque
{
    public record ObjetoFinalRegistroInventario
    {
        public string ProdutoST { get; set; }

        public string TipoLinha { get; set; }

        public decimal Aliquota { get; set; }

        public string ClasseProduto { get; set; }

        public string NomeClasse { get; set; }

        public string ClassificacaoFiscal { get; set; }

        public string CodigoProduto { get; set; }

        public string Discriminacao { get; set; }

        public string Unidade { get; set; }

        /// <summary>
        /// Recomputed from SaldoCusto minus SaldoCustoDeposito each time it is read, so changing
        /// either balance changes it. For example, 50 minus 50 gives 0.
        /// </summary>
        public decimal? Quantidade => SaldoCusto - SaldoCustoDeposito;

        /// <summary>
        /// Null until assigned; nothing here derives it from CustoMedio or from Quantidade.
        /// </summary>
        public decimal? PrecoUnitario { get; set; } = null;

        public decimal? PrecoTotal { get; set; } = null;

        public string TipoClasse { get; set; }

        /* COLUNAS AUXILIARES */
        internal decimal SaldoCusto { get; set; }

        /// <summary>
        /// Subtracted from SaldoCusto to produce Quantidade.
        /// </summary>
        internal decimal SaldoCustoDeposito { get; set; }

        internal decimal CustoMedio { get; set; }

        internal decimal IcmsMedio { get; set; }

        internal string CodPro { get; set; }

        internal string CodInterno { get; set; }

        internal string ClasProd { get; set; }

        internal string CF { get; set; }

        internal string ClasFiscal { get; set; }

        internal string DigitoVerificador { get; set; }

        internal string CodigoNcm { get; set; }
    }
}
