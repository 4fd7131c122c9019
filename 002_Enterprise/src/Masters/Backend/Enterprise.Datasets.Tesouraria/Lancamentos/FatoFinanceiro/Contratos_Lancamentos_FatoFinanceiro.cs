/*
 * Holds settable criteria with no validation: integer arrays, two optional dates, integer codes,
 * strings and a Lib.FormatoSaidaRelatorio value.
 */
using System;

namespace Enterprise.Datasets.Tesouraria
{
    /// <summary>
    /// As a record it gets value equality, but array properties compare by reference, so two
    /// instances with equal array contents differ.
    /// </summary>
    public record FiltrosLancamentosFatoFinanceiro
    {
        /// <summary>
        /// Arrays stay null when unset, not empty.
        /// </summary>
        public int[] ListaFiliais { get; set; }
        public int[] ListaContasCorrentesCaixas { get; set; }
        public int[] ListaTpOs { get; set; }
        /// <summary>
        /// Nullable, so either date may be absent.
        /// </summary>
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        /// <summary>
        /// Defaults to zero when not assigned.
        /// </summary>
        public int OpcaoPeriodo { get; set; }
        public int Situacao { get; set; }
        public string DocumentoInicial { get; set; }
        public string DocumentoFinal { get; set; }
        public string Conciliacao { get; set; }
        public int[] ListaTiposDeDocumento { get; set; }
        /// <summary>
        /// Typed as string, not bool, so the reader decides which values count.
        /// </summary>
        public string SomenteLancamentosManuais { get; set; }
        public string FiltrarPeloTpODosDocumentosDaBaixa { get; set; }
        public int[] ListaFontesReceita { get; set; }
        public int OrdemRelatorio { get; set; }
        public Lib.FormatoSaidaRelatorio FormatoSaidaSelecionado { get; set; }
    }
}
