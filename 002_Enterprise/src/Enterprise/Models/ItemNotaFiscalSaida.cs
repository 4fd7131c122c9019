/*
 * Describes one line of an outgoing invoice. It links to its Nota and Produto navigations and to
 * an optional ItemNotaFiscalSaidaComplemento that holds the extended tax and cost data. The
 * default-value hook normalises the identifying text fields. Flags such as EstoqueAtualizado and
 * CustoMedioAtualizado are nullable, so an unset state can be told apart from false.
 */
using Enterprise.Web;

namespace Enterprise.Models
{
    public class ItemNotaFiscalSaida : BaseTabela
    {
        public int Id { get; set; }
        public string? NumeroNota { get; set; }
        public string? Serie { get; set; }
        public string? CodigoProduto { get; set; }
        public Produto? Produto { get; set; }
        public string? CodigoInterno { get; set; }
        public string? DigitoVerificador { get; set; }
        public decimal Quantidade { get; set; }
        public decimal Preco { get; set; }
        public int NumeroOrdem { get; set; }
        public NotaFiscalSaida? Nota { get; set; }
        public string? Unidade { get; set; }
        public int? ItemPedido { get; set; }
        public string? Item { get; set; }
        public decimal AliquitaIpi { get; set; }
        public decimal ValorDesconto { get; set; }
        public ItemNotaFiscalSaidaComplemento? Complemento { get; set; }
        public bool? EstoqueAtualizado { get; set; }
        public bool? CustoMedioAtualizado { get; set; }
        public string? CodigoFilial { get; set; }
        public string? Cst { get; set; }
        public decimal? ValorCustoMedio { get; set; }
        public decimal? ValorICMSCustoMedio { get; set; }
        /// <summary>
        /// NumeroOrdemDevolucao and ItemDevolucao are plain values with no navigation property, so
        /// nothing here loads a matching item. NumeroOrdemDevolucao is a non-nullable int and reads
        /// 0 when never set.
        /// </summary>
        public int NumeroOrdemDevolucao { get; set; }
        public string? ItemDevolucao { get; set; }
        public string? CodigoFiscalOperacao { get; set; }
        public decimal? PrecoVendaTabela { get; set; }
        public string? CodigoMensagemTributaria { get; set; }
        public string? CodigoClassificacaoFiscal { get; set; }

        public DateTime DataEmissao { get; set; }
        public decimal QuantidadeDevolvida { get; set; }

        /// <summary>
        /// After the base defaults, each of seven text fields either turns from null into an empty
        /// string or loses its trailing whitespace; for example, a Serie of "1  " becomes "1".
        /// CodigoFilial, Cst, CodigoFiscalOperacao and the other strings are left untouched and can
        /// stay null.
        /// </summary>
        protected override void DefinirValoresPadrao(UsuarioLogado usuario, Enterprise.DB.EnterpriseDBContext? dbContext = null)
        {
            base.DefinirValoresPadrao(usuario, dbContext);

            this.NumeroNota = this.NumeroNota == null ? "" : this.NumeroNota.TrimEnd();
            this.Serie = this.Serie == null ? "" : this.Serie.TrimEnd();
            this.CodigoProduto = this.CodigoProduto == null ? "" : this.CodigoProduto.TrimEnd();
            this.CodigoInterno = this.CodigoInterno == null ? "" : this.CodigoInterno.TrimEnd();
            this.DigitoVerificador = this.DigitoVerificador == null ? "" : this.DigitoVerificador.TrimEnd();
            this.Unidade = this.Unidade == null ? "" : this.Unidade.TrimEnd();
            this.Item = this.Item == null ? "" : this.Item.TrimEnd();
        }
    }
}
