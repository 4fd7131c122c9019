/*
 * Carries a receivables report's settings as one mutable record with no logic of its own: integer
 * codes, integer arrays, optional start and end dates, optional decimal bounds, string flags and
 * an output format. Because it is a record, two instances compare equal when their properties are
 * equal. Array properties, however, compare by reference, so two instances holding separately
 * built arrays with the same contents are not equal.
 */
using System;

namespace Enterprise.Datasets.ContaReceber
{

    public record FiltrosAnaliticoSinteticoContaReceber
    {
        public int ModeloRelatorio { get; set; }
        /// <summary>
        /// Array properties stay null until set, and nothing here replaces null with an empty
        /// array, so readers must handle both null and empty.
        /// </summary>
        public int[] ListaFiliais { get; set; }
        public int[] ListaVendedores { get; set; }
        public int[] ListaClientes { get; set; }
        public int[] ListaTpOs { get; set; }
        /// <summary>
        /// Dates come in Inicial/Final pairs, each nullable, so either end of a range can be left
        /// unset on its own and nothing enforces Inicial not after Final.
        /// </summary>
        public DateTime? VencimentoInicial { get; set; }
        public DateTime? VencimentoFinal { get; set; }
        public DateTime? EmissaoInicial { get; set; }
        public DateTime? EmissaoFinal { get; set; }
        public DateTime? DataBorderoInicial { get; set; }
        public DateTime? DataBorderoFinal { get; set; }
        public DateTime? DataConsolidacaoInicial { get; set; }
        public DateTime? DataConsolidacaoFinal { get; set; }
        public DateTime? DataProgramacaoInicial { get; set; }
        public DateTime? DataProgramacaoFinal { get; set; }
        public int LocalPortador { get; set; }
        public int Situacao { get; set; }
        public int SituacaoCartorio { get; set; }
        public DateTime? DataCartorioInicial { get; set; }
        public DateTime? DataCartorioFinal { get; set; }
        public int TipoDeCobranca { get; set; }
        public int[] ListaTiposDeDocumento { get; set; }
        public int[] ListaClassificacoesClientes { get; set; }
        public int TipoDeVencimento { get; set; }
        public int FormaDePagamento { get; set; }
        /// <summary>
        /// Typed as byte rather than int, so its values are limited to 0 through 255.
        /// </summary>
        public byte SituacaoPrevisao { get; set; }
        public int[] ListaBorderos { get; set; }
        public int VendedorRelacionadoCliente { get; set; }
        /// <summary>
        /// Nullable, so an unset bound stays distinct from an explicit zero.
        /// </summary>
        public decimal? MovimentacaoMinimaCliente { get; set; }
        public decimal? MovimentacaoMaximaCliente { get; set; }
        public string ContasAutorizadas { get; set; }
        /// <summary>
        /// These flags are plain strings, and nothing here limits which values they may hold.
        /// </summary>
        public string MostrarFoneCliente { get; set; }
        public string MostrarDiasEmAtraso { get; set; }
        public string MostrarDataProgramacao { get; set; }
        public string MostrarAcompanhamento { get; set; }
        public string MostrarAutorizanteCrediario { get; set; }
        public string MostrarSomenteValorNominal { get; set; }
        public string AgruparPorVendedor { get; set; }
        public string QuebrarPorVendedor { get; set; }
        public string MostrarVendedor { get; set; }
        public string QuebrarPorCliente { get; set; }
        public string ClienteRegistroSPC { get; set; }
        public string StatusEmissao { get; set; }
        public string UsarDataProgamacaoParaEncargo { get; set; }
        public string MostrarVencimentoSemMoverDiaUtil { get; set; }
        public int Cobrador { get; set; }
        public int ClienteAssociado { get; set; }
        public int[] ListaFontesReceita { get; set; }
        public int[] ListaTiposDeAcompanhamento { get; set; }
        public DateTime? DataAcompanhamentoInicial { get; set; }
        public DateTime? DataAcompanhamentoFinal { get; set; }
        public string ApenasUltimoAcompanhamento { get; set; }
        /// <summary>
        /// Unlike the other dates, this one is not nullable, so if never assigned it holds
        /// default(DateTime), which is DateTime.MinValue.
        /// </summary>
        public DateTime DataProximoContato { get; set; }
        public int OrdemRelatorio { get; set; }
        public Lib.FormatoSaidaRelatorio FormatoSaidaSelecionado { get; set; }
    }
}
