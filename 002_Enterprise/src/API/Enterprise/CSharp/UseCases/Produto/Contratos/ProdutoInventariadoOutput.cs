/*
 * Describes an inventoried product for output: branch, supplier, descriptions, sale settings,
 * counted quantity and batch, plus nested barcode references and packagings; it holds data only.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Produto.Contratos
{
    public record ProdutoInventariadoOutput
    {
        public int OidFilial { get; set; }
        public string CodigoFilial { get; set; }
        public string CodigoProduto { get; set; }
        public string RazaoSocialFornecedor { get; set; }
        public string DigitoVerificador { get; set; }
        public string CodigoFabricante { get; set; }
        public string DescricaoProduto { get; set; }
        public string DescricaoProdutoLonga { get; set; }
        public string ReferenciaProduto { get; set; }
        public int DigitarQuantidadeItensNoCaixa { get; set; }
        public bool BloquearDigitacaoCodigoBarrasNoCaixa { get; set; }
        public decimal QuantidadeMinimaVenda { get; set; }
        /// <summary>
        /// Not initialised here, so it is null unless assigned; record equality compares this list
        /// and Embalagens by reference, not by contents.
        /// </summary>
        public List<OutrasReferenciasProdutoOutput> OutrasReferencias { get; set; }
        public decimal QuantidadeContada { get; set; }
        public List<EmbalagemOutput> Embalagens { get; set; }
        public string Lote { get; set; }
        public string LoteInterno { get; set; }
    }
}
