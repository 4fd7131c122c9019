/*
 * Holds a set of report filter values as mutable fields behind plain get/set properties, with no
 * validation, defaults or derived values of its own. Callers set whichever properties they need
 * and pass the object on, and the code that reads it decides which combinations are valid. Because
 * it is a record, two instances are equal when every backing field matches. Strings compare by
 * content, but arrays match only when both hold the very same array instance, so two separately
 * built lists with equal contents make the records unequal.
 */
using System;

using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.ContaReceber

    {
    /// <summary>
    /// Although declared as a record, every property has a public setter. Changing a property after
    /// the instance is used as a dictionary or set key changes its hash code and can make it
    /// unfindable. A with expression copies the fields shallowly, so the copy shares the same
    /// arrays.
    /// </summary>
    public record FiltrosAnaliticoBaixasContaReceber
        {
        #region "Variáveis Internas"
        /// <summary>
        /// Array fields stay null, not empty, until assigned, so readers must tell a null list
        /// apart from a zero-length one themselves.
        /// </summary>
        private Int32[] listaFiliais;
        private Int32[] listaVendedores;
        private Int32[] listaClientes;
        private Int32[] listaTpOs;
        /// <summary>
        /// Each Inicial/Final pair bounds one date range, and null leaves that end open. Nothing
        /// here checks that the start comes before the end.
        /// </summary>
        private DateTime? vencimentoInicial;
        private DateTime? vencimentoFinal;
        private DateTime? recebimentoInicial;
        private DateTime? recebimentoFinal;
        private DateTime? dataProcessamentoInicial;
        private DateTime? dataProcessamentoFinal;
        /// <summary>
        /// Unset integer filters hold 0, which looks the same here as an explicit 0, so the
        /// consumer decides what 0 means.
        /// </summary>
        private Int32 localPortador;
        private Int32 tipoDeCobranca;
        private Int32 numeroMovimento;
        private Int32 situacaoProtesto;
        private Int32[] listaTiposDeDocumento;
        private Int32[] listaTiposDePagamento;
        private Int32[] listaContasDeRecebimento;
        /// <summary>
        /// These three options are stored as strings rather than booleans and default to null. No
        /// set of accepted values is enforced here.
        /// </summary>
        private String mostrarDiasEmAtraso;
        private String somenteComJurosEspecial;
        private String movimentosDevolucao;
        private Int32 clienteAssociado;
        private Int32 usuarioDaBaixa;
        private Int32[] listaFontesReceita;
        private Int32 ordemRelatorio;
        /// <summary>
        /// Holds default(FormatoSaidaRelatorio) until a value is assigned.
        /// </summary>
        private FormatoSaidaRelatorio formatoSaidaSelecionado;
        #endregion
        #region "Variáveis Externas"
        /// <summary>
        /// The getter returns the stored array itself rather than a copy. A caller that edits its
        /// elements therefore changes the filter held by this record, and the same holds for every
        /// array property below.
        /// </summary>
        public Int32[] ListaFiliais
            {
            get { return this.listaFiliais; }
            set { this.listaFiliais = value; }
            }
        public Int32[] ListaVendedores
            {
            get { return this.listaVendedores; }
            set { this.listaVendedores = value; }
            }
        public Int32[] ListaClientes
            {
            get { return this.listaClientes; }
            set { this.listaClientes = value; }
            }
        public Int32[] ListaTpOs
            {
            get { return this.listaTpOs; }
            set { this.listaTpOs = value; }
            }
        /// <summary>
        /// Nullable so that either end of the Vencimento range can be left open. The Recebimento
        /// and DataProcessamento ranges below work the same way.
        /// </summary>
        public DateTime? VencimentoInicial
            {
            get { return this.vencimentoInicial; }
            set { this.vencimentoInicial = value; }
            }
        public DateTime? VencimentoFinal
            {
            get { return this.vencimentoFinal; }
            set { this.vencimentoFinal = value; }
            }
        public DateTime? RecebimentoInicial
            {
            get { return this.recebimentoInicial; }
            set { this.recebimentoInicial = value; }
            }
        public DateTime? RecebimentoFinal
            {
            get { return this.recebimentoFinal; }
            set { this.recebimentoFinal = value; }
            }
        public DateTime? DataProcessamentoInicial
            {
            get { return this.dataProcessamentoInicial; }
            set { this.dataProcessamentoInicial = value; }
            }
        public DateTime? DataProcessamentoFinal
            {
            get { return this.dataProcessamentoFinal; }
            set { this.dataProcessamentoFinal = value; }
            }
        public Int32 LocalPortador
            {
            get { return this.localPortador; }
            set { this.localPortador = value; }
            }
        public Int32 TipoDeCobranca
            {
            get { return this.tipoDeCobranca; }
            set { this.tipoDeCobranca = value; }
            }
        public Int32 NumeroMovimento
            {
            get { return this.numeroMovimento; }
            set { this.numeroMovimento = value; }
            }
        public Int32 SituacaoProtesto
            {
            get { return this.situacaoProtesto; }
            set { this.situacaoProtesto = value; }
            }
        public Int32[] ListaTiposDeDocumento
            {
            get { return this.listaTiposDeDocumento; }
            set { this.listaTiposDeDocumento = value; }
            }
        public Int32[] ListaTiposDePagamento
            {
            get { return this.listaTiposDePagamento; }
            set { this.listaTiposDePagamento = value; }
            }
        public Int32[] ListaContasDeRecebimento
            {
            get { return this.listaContasDeRecebimento; }
            set { this.listaContasDeRecebimento = value; }
            }
        /// <summary>
        /// The string is passed through unchanged, so a null or unexpected text reaches the
        /// consumer as it was set.
        /// </summary>
        public String MostrarDiasEmAtraso
            {
            get { return this.mostrarDiasEmAtraso; }
            set { this.mostrarDiasEmAtraso = value; }
            }
        public String SomenteComJurosEspecial
            {
            get { return this.somenteComJurosEspecial; }
            set { this.somenteComJurosEspecial = value; }
            }
        public String MovimentosDevolucao
            {
            get { return this.movimentosDevolucao; }
            set { this.movimentosDevolucao = value; }
            }
        public Int32 ClienteAssociado
            {
            get { return this.clienteAssociado; }
            set { this.clienteAssociado = value; }
            }
        public Int32 UsuarioDaBaixa
            {
            get { return this.usuarioDaBaixa; }
            set { this.usuarioDaBaixa = value; }
            }
        public Int32[] ListaFontesReceita
            {
            get { return this.listaFontesReceita; }
            set { this.listaFontesReceita = value; }
            }
        public Int32 OrdemRelatorio
            {
            get { return this.ordemRelatorio; }
            set { this.ordemRelatorio = value; }
            }
        /// <summary>
        /// Like every other property, it stores whatever it is given without any check.
        /// </summary>
        public FormatoSaidaRelatorio FormatoSaidaSelecionado
            {
            get { return this.formatoSaidaSelecionado; }
            set { this.formatoSaidaSelecionado = value; }
            }
        #endregion
        }
    }
