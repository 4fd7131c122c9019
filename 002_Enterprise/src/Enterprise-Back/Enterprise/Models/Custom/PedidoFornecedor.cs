/*
 * Supplier purchase order. Its default step runs the base defaults first, then turns MinValue
 * dates into "now" or null. If no positive order number was given, it generates one from the
 * highest NumeroPedido already in the context's PedidosFornecedores.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Web;
using System;
using System.Linq;

namespace Enterprise.Models
{
    public class PedidoFornecedor : BaseTabela
    {
        public int NumeroPedido { get; set; }

        public string CodigoFilial { get; set; }

        public string CodigoComprador { get; set; }

        public int? OidFornecedor { get; set; }

        public string TPO { get; set; }

        public DateTime? DataPedido { get; set; }

        public int? OidCondicaoPagamento { get; set; }

        public DateTime? DataPrevisaoFaturamento { get; set; }

        public DateTime? DataPrevisaoEntrega { get; set; }

        public decimal? ValorFrete { get; set; }

        public string Observacao { get; set; }

        public string Observacao2 { get; set; }

        public string Observacao3 { get; set; }

        public string Transportadora { get; set; }

        public bool? Deposito { get; set; }

        public short QuantidadeParcelasGeradas { get; set; }

        public int? OidMoeda { get; set; }

        public bool? TipoFreteCIF { get; set; }

        public bool? FretePorPeso { get; set; }

        public decimal? ValorPedido { get; set; }

        public DateTime? DataPrimeiroPagamento { get; set; }

        public string FilialAbastecimento { get; set; }

        public bool FornecedorSimplesNacional { get; set; }

        public bool TransportadorSimplesNacional { get; set; }

        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext dbContext = null)
        {
            base.DefinirValoresPadrao(usuario, dbContext);

            // Only the exact DateTime.MinValue is replaced, with the local current time. A null
            // DataPedido compares false and stays null.
            if (DataPedido == DateTime.MinValue)
            {
                DataPedido = DateTime.Now;
            }

            // For the forecast and first-payment dates, MinValue means "not given", so null is
            // stored instead.
            if (DataPrevisaoEntrega == DateTime.MinValue)
            {
                DataPrevisaoEntrega = null;
            }
            if (DataPrevisaoFaturamento == DateTime.MinValue)
            {
                DataPrevisaoFaturamento = null;
            }
            if (DataPrimeiroPagamento == DateTime.MinValue)
            {
                DataPrimeiroPagamento = null;
            }
            // Zero and negative numbers both count as unassigned. The dbContext must be supplied
            // in that case, because the generator queries it.
            if (NumeroPedido <= 0)
            {
                NumeroPedido = _GerarNumeroPedidoDeFornecedor(dbContext);
            }
        }

        private int _GerarNumeroPedidoDeFornecedor(EnterpriseDBContext dbContext)
        {
            // Any() guards Max, which throws on an empty sequence of int. With no rows the base is
            // 0, so the first candidate is 1.
            var ultimoNumeroPedidoFornecedor = dbContext.PedidosFornecedores.Any() ? dbContext.PedidosFornecedores.Max(x => x.NumeroPedido) : 0;
            return new GerarChaveUnica().Executar(
                ultimoNumeroPedidoFornecedor + 1,
                "##PC##",
                dbContext,
                (valorAtual, numeroTentativas) => ultimoNumeroPedidoFornecedor + 1 + numeroTentativas
            );
        }
    }
}
