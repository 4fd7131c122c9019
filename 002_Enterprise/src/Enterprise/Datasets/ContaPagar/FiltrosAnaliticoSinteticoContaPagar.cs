/*
 * Carries a set of report parameters as plain settable properties with no logic of its own:
 * selection lists, paired start and end dates, numeric codes, text options and an output format.
 * Whatever code builds or reads an instance decides what each value means.
 */
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.ContaPagar;

/// <summary>
/// Being a record, it gets value equality and with-expressions. The int[] properties still compare
/// by array reference, so two instances whose arrays hold equal contents are unequal unless they
/// share the same arrays.
/// </summary>
public record FiltrosAnaliticoSinteticoContaPagar
{
    public int ModeloRelatorio { get; set; }
    /// <summary>
    /// Lists stay null until assigned, and a null list and an empty array are distinct values.
    /// </summary>
    public int[]? ListaFiliais { get; set; }
    public int[]? ListaEmitentes { get; set; }
    public int[]? ListaTpOs { get; set; }
    /// <summary>
    /// Dates come in Inicial/Final pairs, and nothing here checks that both are set or that the
    /// start precedes the end.
    /// </summary>
    public DateTime? VencimentoInicial { get; set; }
    public DateTime? VencimentoFinal { get; set; }
    public DateTime? ChegadaInicial { get; set; }
    public DateTime? ChegadaFinal { get; set; }
    public DateTime? DataConsolidacaoInicial { get; set; }
    public DateTime? DataConsolidacaoFinal { get; set; }
    public DateTime? DataProgramacaoInicial { get; set; }
    public DateTime? DataProgramacaoFinal { get; set; }
    /// <summary>
    /// Non-nullable int codes default to 0 when never set, so an explicit 0 cannot be told apart
    /// from an unassigned value.
    /// </summary>
    public int LocalPortador { get; set; }
    public int Situacao { get; set; }
    public int SituacaoCartorio { get; set; }
    public DateTime? DataCartorioInicial { get; set; }
    public DateTime? DataCartorioFinal { get; set; }
    public int[]? ListaTiposDeDocumento { get; set; }
    public int[]? ListaClassificacoesFornecedores { get; set; }
    public int TipoDeVencimento { get; set; }
    public int FormaDePagamento { get; set; }
    /// <summary>
    /// As a byte, this code is limited to 0 through 255.
    /// </summary>
    public byte SituacaoPrevisao { get; set; }
    /// <summary>
    /// These options are typed as strings rather than bools, and no accepted values are enforced
    /// here.
    /// </summary>
    public string? ContidoBordero { get; set; }
    public int[]? ListaBorderos { get; set; }
    public string? ArquivoAgendamento { get; set; }
    public string? ContasAutorizadas { get; set; }
    public string? MostrarDiasEmAtraso { get; set; }
    public string? MostrarRazaoSocialFornecedor { get; set; }
    public string? MostrarFornecedorOrigem { get; set; }
    public string? UsarDataProgamacaoParaEncargo { get; set; }
    public string? MostrarVencimentoSemMoverDiaUtil { get; set; }
    public string? MostrarTpONoLugarDeFornecedorIndeterminado { get; set; }
    public string? MostrarContasGerenciais { get; set; }
    public int[]? ListaFontesReceita { get; set; }
    public DateTime? DataPagamentoAgendamentoInicial { get; set; }
    public DateTime? DataPagamentoAgendamentoFinal { get; set; }
    public string? MostrarTotalDeDocumentos { get; set; }
    public string? MostrarDataProgramacao { get; set; }
    public string? MostrarBancoCreditoContaCorrente { get; set; }
    public int PlanoGerencial1 { get; set; }
    /// <summary>
    /// The start and end accounts are independent ints with no check that the start is at most the
    /// end.
    /// </summary>
    public int ContaInicialPlanoGerencial1 { get; set; }
    public int ContaFinalPlanoGerencial1 { get; set; }
    public int PlanoGerencial2 { get; set; }
    public int CriadoPor { get; set; }
    public int OrdemRelatorio { get; set; }
    /// <summary>
    /// This stays null when no output format has been chosen.
    /// </summary>
    public FormatoSaidaRelatorio? FormatoSaidaSelecionado { get; set; }
}
