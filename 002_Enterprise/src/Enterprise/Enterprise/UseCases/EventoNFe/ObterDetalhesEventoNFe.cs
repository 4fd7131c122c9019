/*
 * Declares the request and response shapes for fetching the item rows of an electronic invoice
 * event, plus a helper that reads a company-level setting. Input selects the event type, an
 * optional id, an order number and the user. Output carries a list of OutputItem rows, each
 * pairing invoice-side quantities, units and CBS/IBS values with detail-side ones and product unit
 * data. The helper queries one parameter for one company and reduces its text value to a boolean.
 */
using Microsoft.EntityFrameworkCore;

using Enterprise.DB;
using Enterprise.UseCases.Parametro;

namespace Enterprise.UseCases.EventoNFe
{
    public partial class ObterDetalhesEventoNFe : IObterDetalhesEventoNFe
    {
        public record Input
        {
            public TipoEventoNotaFiscalEletronica EventoOid { get; set; }

            /// <summary>
            /// Nullable, so a request may leave the id unset.
            /// </summary>
            public int? Id { get; set; }

            public int NumeroOrdem { get; set; }

            public int UsuarioOid { get; set; }
        }

        public record Output
        {
            public List<OutputItem> Itens { get; set; }
        }

        public record OutputItem
        {
            public int? EventoId { get; set; }

            public int? DetalheId { get; set; }

            public string IdentificadorTemporario { get; set; }

            public int NumeroOrdem { get; set; }

            public string NumeroNotaFiscal { get; set; }

            public string Serie { get; set; }

            public DateTime? DataEmissao { get; set; }

            public DateTime? DataSaida { get; set; }

            public string Destinatario { get; set; }

            public string Transportadora { get; set; }

            public DateTime? DataPrevisaoEntregaAtual { get; set; }

            public DateTime? DataPrevisaoEntregaNova { get; set; }

            public DateTime? DataChegada { get; set; }

            public string RazaoSocialFornecedor { get; set; }

            public string Item { get; set; }

            public string CodigoProduto { get; set; }

            public string Referencia { get; set; }

            public string DescricaoProduto { get; set; }

            /// <summary>
            /// The fields suffixed NotaFiscal and those suffixed Detalhe form parallel sets of
            /// quantity, unit, CBS and IBS values.
            /// </summary>
            public decimal? QuantidadeNotaFiscal { get; set; }

            public string UnidadeNotaFiscal { get; set; }

            public decimal? ValorCBSNotaFiscal { get; set; }
 
            public decimal? ValorIBSNotaFiscal { get; set; }
          
            public decimal? QuantidadeDetalhe { get; set; }

            public string UnidadeDetalhe { get; set; }

            public decimal? ValorCBSDetalhe { get; set; }
 
            public decimal? ValorIBSDetalhe { get; set; }
             
            public string UnidadeProduto { get; set; }

            public decimal? FatorConversaoUnidade { get; set; }

            public int? NumeroOrdemNotaReferenciada { get; set; }

            public string ChaveAcessoNotaReferenciada { get; set; }

            public string ItemNotaReferenciada { get; set; }

            public bool? AtivoImobilizado { get; set; }
        }

        #region Métodos estáticos

        /// <summary>
        /// Returns true only when the parameter value is "S" in either letter case. A null output,
        /// a null value, or any other text such as "N" or "Sim" gives false.
        /// </summary>
        private static bool _ObterParametroUtilizarDescricaoLongaProdutos(int empresaOid, EnterpriseDBContext dbContext)
        {
            var input = new ObterParametroInput()
            {
                NomeInterno = Utils.Parametros.NucleoComercial.Empresa.UTILIZAR_DESCRICAO_LONGA_PRODUTOS,
                OidItem = empresaOid
            };

            // The result passes through RBang before use, and output is still null-checked on the
            // next line.
            var output = new ObterParametros().Executar(input, dbContext, true).RBang();

            string valorParam = output?.Valor;

            // string.Compare with ignoreCase true returns 0 for both "s" and "S", so either one
            // turns the setting on.
            if (valorParam != null && string.Compare(valorParam, "S", true) == 0)
            {                
                return true;
            }

            return false;
        }

        #endregion
    }
}
