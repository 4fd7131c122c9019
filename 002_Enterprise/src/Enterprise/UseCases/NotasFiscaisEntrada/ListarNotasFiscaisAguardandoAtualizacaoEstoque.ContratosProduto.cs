/*
 * Declares plain data records nested in the partial class
 * ListarNotasFiscaisAguardandoAtualizacaoEstoque. They hold values only and carry no logic.
 * Produto links to its ProdutoEmbalagem entries through Embalagens. Every property has a public
 * setter, so callers fill the values after construction.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.NotasFiscaisEntrada;

public partial class ListarNotasFiscaisAguardandoAtualizacaoEstoque
{
    /// <summary>
    /// Record equality compares each property in turn. Embalagens and OutrasReferencias are
    /// compared by reference, so two Produto values holding equal but separate collections are not
    /// equal.
    /// </summary>
    public record Produto
    {
        /// <summary>
        /// The null! initializers only silence nullable warnings, so string and collection
        /// properties stay null until they are set.
        /// </summary>
        public string Codigo { get; set; } = null!;
        public string Referencia { get; set; } = null!;
        public string Descricao { get; set; } = null!;
        public decimal PesoLiquido { get; set; }
        /// <summary>
        /// Unlike PesoLiquido, PesoBruto is null when no value is set. ConfereProduto likewise has
        /// three states: true, false or null.
        /// </summary>
        public decimal? PesoBruto { get; set; }
        public string Status { get; set; } = null!;
        public string CodigoClasse { get; set; } = null!;
        public decimal QuantidadeMinimaVenda { get; set; }
        public int OidUnidade1 { get; set; }
        public int OidUnidade2 { get; set; }
        public int OidUnidade3 { get; set; }
        public int OidUnidade4 { get; set; }
        public decimal FatorConversaoUnidade { get; set; }
        public decimal FatorConversaoUnidade3 { get; set; }
        public decimal FatorConversaoUnidade4 { get; set; }
        public string UnidadeMedida1 { get; set; } = null!;
        public string UnidadeMedida2 { get; set; } = null!;
        public string UnidadeMedida3 { get; set; } = null!;
        public string UnidadeMedida4 { get; set; } = null!;
        public string CodigoFabricante { get; set; } = null!;
        public string DigitoVerificador { get; set; } = null!;
        public int DigitarQuantidadeItensNoCaixa { get; set; }
        public bool BloquearDigitacaoCodigoBarrasNoCaixa { get; set; }
        public bool? ConfereProduto { get; set; }
        public IEnumerable<ProdutoEmbalagem> Embalagens { get; set; } = null!;
        public IEnumerable<ProdutoReferencia> OutrasReferencias { get; set; } = null!;
    }

    public record NotaFiscalItemLote
    {
        public int Codigo { get; set; }
        public decimal Quantidade { get; set; }
        public string LoteInterno { get; set; } = null!;
        public string Lote { get; set; } = null!;
        public string DescricaoTonalidade { get; set; } = null!;
        public string DescricaoBitola { get; set; } = null!;
    }

    public record PedidoVendaRelacionado
    {
        public int CodigoItem { get; set; }
        public decimal Quantidade { get; set; }
        public int NumeroPedido { get; set; }
    }
    
    public partial record ProdutoEmbalagem
    {
        /// <summary>
        /// Quantidade defaults to 0 when unset, as do the int and decimal properties in the other
        /// records.
        /// </summary>
        public string CodigoDeBarras { get; set; } = null!;
        public string CodigoProduto { get; set; } = null!;
        public decimal Quantidade { get; set; }
    }
}
