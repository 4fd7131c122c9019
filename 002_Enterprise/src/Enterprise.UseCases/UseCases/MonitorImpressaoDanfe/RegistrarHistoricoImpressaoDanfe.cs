/*
 * Records DANFE print events as rows in HistoricoNfe. Executar validates the input, opens the
 * transaction, then calls _ContinuarAposValidacoes, which builds the texts with MontarTextos and
 * inserts one row per text. It commits at the end and rolls back on any exception. MontarTextos is
 * static and never touches the database, so the texts can be built and checked on their own.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MonitorImpressaoDanfe;

public class RegistrarHistoricoImpressaoDanfe
{
    /// <summary>
    /// Used in the suffix whenever NomeDoSistema is null, empty or whitespace; any other value is
    /// trimmed and used instead.
    /// </summary>
    public const string NomeDoSistemaNoHistorico = "MonitorImpDANFE";

    public enum EventoDeImpressao
    {
        Concluida = 1,
        Falha = 2,
        FilaInacessivel = 3
    }

    /// <summary>
    /// MontarTextos cuts each text to its first 254 characters before it is inserted.
    /// </summary>
    public const int TamanhoMaximoDoTexto = 254;

    public record Input
    {
        public int NumOrd { get; set; }
        public EventoDeImpressao Evento { get; set; }
        public string? Impressora { get; set; }
        public bool EtiquetaZebra { get; set; }
        public int UsuarioOid { get; set; }
        /// <summary>
        /// Zero or negative counts as one copy, because MontarTextos applies Math.Max(1, Vias).
        /// </summary>
        public int Vias { get; set; }
        public string? NomeDoSistema { get; set; }
    }

    public record Output
    {
        public int LinhasGravadas { get; set; }
        public IReadOnlyList<string> Textos { get; set; }
    }

    public ResultadoOperacao<RegistrarHistoricoImpressaoDanfe.Output> Executar(
        RegistrarHistoricoImpressaoDanfe.Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transacao)
        {
            try
            {
                var resultadoValidacao = _ExecutarValidacoes(input);

                if (!resultadoValidacao.DadosValidos)
                    return ErrosMonitorImpressaoDanfe.FalhaDeValidacao<RegistrarHistoricoImpressaoDanfe.Output, RegistrarHistoricoImpressaoDanfe.Input>(resultadoValidacao);

                // The transaction starts only after validation passes, so every insert from one
                // call commits or rolls back together.
                transacao.BeginTransaction(dbContext);

                var retorno = _ContinuarAposValidacoes(input, dbContext);

                transacao.Commit();

                return ResultadoOperacao<RegistrarHistoricoImpressaoDanfe.Output>.Sucesso(retorno);
            }
            catch (Exception excecao)
            {
                // A failure on any insert also undoes the rows already inserted by this call.
                transacao.Rollback();

                return ObterResultadoOperacaoParaExcecao<RegistrarHistoricoImpressaoDanfe.Output>.Obter(excecao);
            }
        }

    public ResultadoValidacao<Input> _ExecutarValidacoes(Input input)
    {
        // An Evento left at its default value 0 fails Enum.IsDefined, so callers must always set
        // it.
        return new PipelineValidacoes<Input>(input)
            .Adicionar(p => p != null, ErrosMonitorImpressaoDanfe.DadosDeEntradaNaoInformados)
            .Adicionar(p => p.NumOrd > 0, ErrosMonitorImpressaoDanfe.NumOrdInvalido)
            .Adicionar(p => Enum.IsDefined(typeof(EventoDeImpressao), p.Evento), "Evento de impressão inválido.")
            .Adicionar(p => p.UsuarioOid > 0, "UsuarioOid inválido.")
            .Executar();
    }

    // Textos gravados no histórico, um conjunto por via (no mínimo uma):
    //  - Concluida: "Impressão da <DANFE>. Impressora: <x> [<sistema>]."
    //  - Falha: "Problemas na impressão da <DANFE>. Impressora: <x> [<sistema>]." (precedido do aviso da etiqueta)
    //  - FilaInacessivel: mensagem de aviso, seguida do "Problemas..."
    // Textos maiores que TamanhoMaximoDoTexto são truncados.
    public static IReadOnlyList<string> MontarTextos(Input input)
    {
        var impressora = input.Impressora ?? string.Empty;
        var nomeDoSistema = string.IsNullOrWhiteSpace(input.NomeDoSistema) ? NomeDoSistemaNoHistorico : input.NomeDoSistema.Trim();
        var sufixo = $"Impressora: {impressora} [{nomeDoSistema}].";
        var descricao = input.EtiquetaZebra ? "DANFE Simplificada" : "DANFE";
        // With Vias = 2 and FilaInacessivel, the loop yields four texts in this order: warning,
        // "Problemas...", warning, "Problemas...".
        var vias = Math.Max(1, input.Vias);

        var brutos = new List<string>();

        for (var via = 0; via < vias; via++)
        {
            switch (input.Evento)
            {
                case EventoDeImpressao.Concluida:
                    brutos.Add($"Impressão da {descricao}. {sufixo}");
                    break;
                case EventoDeImpressao.FilaInacessivel:
                    brutos.Add(MensagemFilaInacessivel);
                    brutos.Add($"Problemas na impressão da {descricao}. {sufixo}");
                    break;
                // Executar lets only Falha reach this branch. A direct call to MontarTextos with
                // an undefined Evento also lands here.
                default: // Falha
                    if (input.EtiquetaZebra)
                        brutos.Add("Não foi possível realizar a impressão da Danfe Simplificada na impressora.");
                    brutos.Add($"Problemas na impressão da {descricao}. {sufixo}");
                    break;
            }
        }

        return brutos
            .Select(t => t.Length > TamanhoMaximoDoTexto ? t.Substring(0, TamanhoMaximoDoTexto) : t)
            .ToList();
    }

    /// <summary>
    /// Lines are separated by bare \r characters, and the whole message goes into a single history
    /// row.
    /// </summary>
    private const string MensagemFilaInacessivel = "Não foi possível acessar a fila de impressão.\r\r" +
        "Se existe uma impressora conectada no computador consulte a documentação da sua impressora para configurá-la corretamente.\r\r" +
        "É altamente recomendado que se configure uma impressora antes de imprimir qualquer relatório. \r" +
        "É possível, também, escolher outro dispositivo de impressão.";

    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        var textos = MontarTextos(input);

        // Each text becomes its own row, inserted in list order. Its timestamp comes from the
        // database server's GETDATE(), not from the application.
        foreach (var texto in textos)
        {
            ExecutarSQL.Executar(
                dbContext,
                "INSERT INTO HistoricoNfe (DataProcessamento, NumOrd, Historico, Usuario) " +
                "VALUES (GETDATE(), @numOrd, @historico, @usuario)",
                new List<ParametroSQL>
                {
                    ParametroSQL.Criar("@numOrd", input.NumOrd),
                    ParametroSQL.Criar("@historico", texto),
                    ParametroSQL.Criar("@usuario", input.UsuarioOid)
                });
        }

        // LinhasGravadas counts the texts sent to the database, one per INSERT call, not a row
        // count reported by the database.
        return new Output { LinhasGravadas = textos.Count, Textos = textos };
    }
}
