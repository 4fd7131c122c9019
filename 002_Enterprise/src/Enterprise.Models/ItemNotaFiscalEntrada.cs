/*
 * Models one line of an incoming invoice, keyed by Id and tied to its NotaFiscalEntrada and
 * Produto. It holds quantity, price, taxes, return references and a complement record.
 */
#region Usings
using Enterprise.Web;
using System;
using Enterprise.DB;

#endregion

namespace Enterprise.Models
{
    /* TABELAS LEGADO
     *  itemNotaFiscalEntrada
     */
    public class ItemNotaFiscalEntrada : BaseTabela
    {
        public int Id { get; set; }
        public string NumeroNota { get; set; }
        /// <summary>
        /// A string, not the Item entity type from this namespace.
        /// </summary>
        public string Item { get; set; }
        public string Serie { get; set; }
        public string CodigoProduto { get; set; }
        public Produto Produto { get; set; }//NAVEGAÇÃO
        public string CodigoFilial { get; set; }
        public string DigitoVerificador { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Preco { get; set; }
        public int NumeroOrdem { get; set; }
        public bool? EstoqueAtualizado { get; set; }
        /// <summary>
        /// Navigation to the parent invoice record.
        /// </summary>
        public NotaFiscalEntrada Nota { get; set; }
        public string Unidade { get; set; }
        public int NumeroOrdemDevolucao { get; set; }
        /// <summary>
        /// Nullable, so a missing conversion factor stays distinct from zero.
        /// </summary>
        public decimal? FatorConversao { get; set; }
        public string ItemDevolucao { get; set; }
        public decimal ValorIpi { get; set; }
        public decimal ValorDesconto { get; set; }
        /// <summary>
        /// Totals and taxes are stored as given; nothing here derives PrecoTotal from Quantidade
        /// and Preco.
        /// </summary>
        public decimal PrecoTotal { get; set; }
        public int NumeroPedido { get; set; }
        public DateTime? DataChegada { get; set; }
        public decimal? CustoVenda { get; set; }
        public bool? CustoMedioAtualizado { get; set; }
        public string Cst { get; set; }
        public decimal ValorSubstituicaoTributaria { get; set; }
        public decimal? BaseIcms { get; set; }
        public decimal AliquotaIcms { get; set; }
        public ItemNotaFiscalEntradaComplemento Complemento { get; set; }


        /// <summary>
        /// Adds nothing to the base defaults and only delegates.
        /// </summary>
        protected override void DefinirValoresPadrao(UsuarioLogado usuario, EnterpriseDBContext dbContext = null)
        {
            base.DefinirValoresPadrao(usuario, dbContext);
        }
    }
}
