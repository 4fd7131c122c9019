/*
 * Holds a group of settable list, date, number and text values in one record, so two instances
 * compare equal when their properties match; array properties compare by reference, so equal
 * contents in separate arrays do not make records equal.
 */
using System;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.ContaPagar
{
    public record FiltrosAnaliticoBaixasContaPagar
    {
        public int[] ListaFiliais { get; set; }
        public int[] ListaEmitentes { get; set; }
        public int[] ListaTpOs { get; set; }
        /// <summary>
        /// The date bounds are nullable, so each one can be left unset, while unset int properties
        /// read as zero.
        /// </summary>
        public DateTime? VencimentoInicial { get; set; }
        public DateTime? VencimentoFinal { get; set; }
        public DateTime? PagamentoInicial { get; set; }
        public DateTime? PagamentoFinal { get; set; }
        public int FornecedorAntecipado { get; set; }
        public int NumeroMovimento { get; set; }

        /// <summary>
        /// This is a plain string, so the record accepts any text here and does not limit it to a
        /// fixed set of values.
        /// </summary>
        public string ContidoBordero { get; set; }
        public int[] ListaBorderos { get; set; }
        public int[] ListaTiposDeDocumento { get; set; }
        public int[] ListaTiposDePagamento { get; set; }
        public int[] ListaContasDePagamento { get; set; }
        public string MostrarRazaoSocialFornecedor { get; set; }
        public int DocumentoRecebimento { get; set; }
        public int UsuarioDaBaixa { get; set; }
        public int[] ListaFontesReceita { get; set; }
        public int OrdemRelatorio { get; set; }
        public FormatoSaidaRelatorio FormatoSaidaSelecionado { get; set; }
    }
}
