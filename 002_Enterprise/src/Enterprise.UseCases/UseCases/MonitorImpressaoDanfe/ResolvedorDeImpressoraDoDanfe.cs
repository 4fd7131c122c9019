using Enterprise.DB;
using Enterprise.Datasets.Danfe;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.DadoAdicional;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using NucleoComumFilial = Enterprise.Utils.Parametros.NucleoComum.Filial;
using ParametrosFilial = Enterprise.Utils.Parametros.Faturamento.Filial;
using TPOFilial = Enterprise.Utils.Parametros.NucleoComercial.Filial;

namespace Enterprise.UseCases.MonitorImpressaoDanfe;

// Impressora a usar na impressão da Danfe: a destinação por usuário.
public static class ResolvedorDeImpressoraDoDanfe
{
    // Definições de dado adicional com a impressora do Danfe.
    public const int DefinicaoImpressoraDoDanfe = 33324;
    public const int DefinicaoImpressoraDoDanfeSimplificado = 40269;

    private static readonly Log Log = new("ResolvedorDeImpressoraDoDanfe");

    public record Entrada
    {
        public int NumOrd { get; set; }
        public string? Formato { get; set; }   // S=Simplificado
        public string? Origem { get; set; }    // M=Manual, demais=automatico
        public int FilialOid { get; set; }     // filial de emissao
        public int UsuarioDoMonitorOid { get; set; } // destino padrao no automatico
    }

    /// <summary>
    /// Never throws. Any exception is logged and yields empty, as does a missing configuration.
    /// </summary>
    public static string Resolver(Entrada entrada, EnterpriseDBContext dbContext)
    {
        try
        {
            var origem = (entrada.Origem ?? string.Empty).Trim();
            var simplificado = string.Equals((entrada.Formato ?? string.Empty).Trim(), "S", StringComparison.OrdinalIgnoreCase);
            // The emitter is resolved before the origin is checked, because both the manual path
            // and the contingency branch use it. Its queries run even when the result is unused.
            var usuarioEmissor = _ObterUsuarioEmissor(entrada, dbContext, out var numOrdOriginal);

            if (origem == "M")
            {
                // Manual: impressora configurada para o usuario emissor.
                var impressora = string.Empty;
                // For Simplificado, the simplified definition wins. An empty value falls back to
                // the regular DANFE definition.
                if (simplificado)
                {
                    impressora = _LerDadoAdicional(usuarioEmissor, DefinicaoImpressoraDoDanfeSimplificado, dbContext);
                }
                if (impressora.Length == 0)
                {
                    impressora = _LerDadoAdicional(usuarioEmissor, DefinicaoImpressoraDoDanfe, dbContext);
                }
                return impressora;
            }

            // Automatico: so e resolvida a impressora quando o monitor e a emissao automatica
            // estao parametrizados na filial de emissao.
            if (_LerParametro(ParametrosFilial.UTILIZA_MONITOR_IMPRESSAO_DANFE, entrada.FilialOid, dbContext) != "S"
                || _LerParametro("UTILIZA_EMISSAO_AUTOMATICA_NF_VENDA_APOS_TRANSFERENCIA_CD", entrada.FilialOid, dbContext) != "S")
            {
                return string.Empty;
            }

            var usuarioDestino = entrada.UsuarioDoMonitorOid;

            // Contingencia: com o parametro marcado e a nota sendo copia de contingencia,
            // o destino e o usuario emissor.
            if (_LerParametro(NucleoComumFilial.UTILIZAR_CONFIGURACAO_IMPRESSORA_USUARIO_NOTA_FISCAL_CONTINGENCIA, entrada.FilialOid, dbContext) == "S")
            {
                // Called again only for its flag, repeating the queries already run inside
                // _ObterUsuarioEmissor.
                _ObterNotaOriginalDaContingencia(entrada.NumOrd, dbContext, out var contingenciaDuplicada);
                if (contingenciaDuplicada)
                {
                    usuarioDestino = usuarioEmissor;
                }
            }

            // The automatic path always reads the regular DANFE definition, even when the format
            // is Simplificado.
            return _LerDadoAdicional(usuarioDestino, DefinicaoImpressoraDoDanfe, dbContext);
        }
        catch (Exception excecao)
        {
            Log.Warn($"Falha ao resolver a impressora do usuário para o NumOrd {entrada.NumOrd}; usada a impressora do INI: {excecao.Message}");
            return string.Empty;
        }
    }

    // Usuario cuja parametrizacao de impressao e usada: o que emitiu a nota
    // (coluna Usuario de HistoricoNfe).
    private const string HistoricoDeEmissaoPrefixo = "Cadastro - Aguardando envio da nota fiscal%";
    private const string HistoricoDeInconsistencia = "Cadastro - Operação não realizada por inconsistências.";

    private static int _ObterUsuarioEmissor(Entrada entrada, EnterpriseDBContext dbContext, out int numOrdOriginal)
    {
        // Contingencia: o historico de emissao e buscado na nota original.
        numOrdOriginal = _ObterNotaOriginalDaContingencia(entrada.NumOrd, dbContext, out _);

        // Cross-docking automatico de compra: vale o criador do documento de origem.
        var criadorCrossDocking = _ObterCriadorDoCrossDocking(entrada, dbContext);
        // A positive cross-docking creator overrides the history lookup entirely.
        if (criadorCrossDocking > 0)
        {
            return criadorCrossDocking;
        }

        // A contingency copy takes the emission history of its original note.
        var numOrdDoHistorico = numOrdOriginal > 0 ? numOrdOriginal : entrada.NumOrd;

        // The earliest matching history row wins. The trailing % makes the Like a prefix match. A
        // null Usuario or no row yields 0, which _LerDadoAdicional turns into an empty printer.
        return dbContext.HistoricosNfe
            .AsNoTracking()
            .Where(h => h.NumeroOrdem == numOrdDoHistorico &&
                        (EF.Functions.Like(h.Historico, HistoricoDeEmissaoPrefixo) ||
                         h.Historico == HistoricoDeInconsistencia))
            .OrderBy(h => h.DataProcessamento)
            .Select(h => h.Usuario ?? 0)
            .FirstOrDefault(); // primeira emissao = quem emitiu de fato
    }

    // Retorna o NumOrd da nota original quando o numOrd recebido nao e de emissao normal
    // e aparece como NumOrdContingencia em ComplementoNfSaida/ComplementoNfEntra; senao, 0.
    // contingenciaDuplicada = true quando a nota original foi encontrada.
    private static int _ObterNotaOriginalDaContingencia(int numOrd, EnterpriseDBContext dbContext, out bool contingenciaDuplicada)
    {
        const int tipoEmissaoNormal = 1;

        contingenciaDuplicada = false;

        var tipoEmissao = dbContext.DadosNotaNfe
            .AsNoTracking()
            .Where(d => d.NumeroDeOrdem == numOrd)
            .Select(d => d.TipoEmissao)
            .FirstOrDefault();

        // Only type 1 skips the lookup. Any other type, or no DadosNotaNfe row at all, goes on to
        // search for an original note.
        if (tipoEmissao == tipoEmissaoNormal)
        {
            return 0;
        }

        var parametros = new List<ParametroSQL>
        {
            ParametroSQL.Criar("@numOrd", numOrd)
        };

        var numOrdOriginal = ExecutarSQL
            .ObterColunaList<int>("SELECT TOP 1 NumOrd FROM ComplementoNfSaida WHERE NumOrdContingencia = @numOrd", dbContext, parametros)
            .FirstOrDefault();

        // ComplementoNfEntra is consulted only when ComplementoNfSaida has no match.
        if (numOrdOriginal <= 0)
        {
            numOrdOriginal = ExecutarSQL
                .ObterColunaList<int>("SELECT TOP 1 NumOrd FROM ComplementoNfEntra WHERE NumOrdContingencia = @numOrd", dbContext, parametros)
                .FirstOrDefault();
        }

        contingenciaDuplicada = numOrdOriginal > 0;

        return numOrdOriginal;
    }

    // Cross-docking automatico de compra: quando o TPO da nota de venda e o parametrizado
    // para o cross-docking na filial, o usuario a usar e o CRIADOPOR do documento de origem
    // da nota de entrada ligada a ela.
    private static int _ObterCriadorDoCrossDocking(Entrada entrada, EnterpriseDBContext dbContext)
    {
        if (_LerParametro(TPOFilial.CROSS_DOCKING_AUTOMATICO_COMPRA, entrada.FilialOid, dbContext) != "S")
        {
            return 0;
        }

        var parametros = new List<ParametroSQL>
        {
            ParametroSQL.Criar("@numOrd", entrada.NumOrd)
        };

        var tpoNotaDeVenda = ExecutarSQL
            .ObterColunaList<string>("SELECT TOP 1 RTRIM(TPO) FROM NFSAIDACAD WHERE NUMORD = @numOrd", dbContext, parametros)
            .FirstOrDefault();

        if (string.IsNullOrWhiteSpace(tpoNotaDeVenda))
        {
            return 0;
        }

        var oidTpoNotaDeVenda = ExecutarSQL
            .ObterColunaList<int>(
                "SELECT TOP 1 OID FROM TPOCAD WHERE RTRIM(TPO) = @tpo",
                dbContext,
                new List<ParametroSQL> { ParametroSQL.Criar("@tpo", tpoNotaDeVenda.Trim()) })
            .FirstOrDefault();

        if (oidTpoNotaDeVenda <= 0)
        {
            return 0;
        }

        // "TPO da nota de venda do cross-docking" e por filial.
        int.TryParse(_LerParametro(TPOFilial.TPO_NF_CROSS_DOCKING_AUTOMATICO, entrada.FilialOid, dbContext), out var tpoDaNotaDeVenda);

        if (tpoDaNotaDeVenda != oidTpoNotaDeVenda)
        {
            return 0;
        }

        // Reuses the @numOrd parameter list. ISNULL and FirstOrDefault both give 0 when there is
        // no creator or no linked entry note.
        return ExecutarSQL
            .ObterColunaList<int>(
                "SELECT TOP 1 ISNULL(DDO.CRIADOPOR, 0) " +
                "FROM NFSAIDACAD NFS " +
                "JOIN COMPLEMENTONFENTRA CPNFE ON CPNFE.SAIDAAUTOMATICA = NFS.NUMORD " +
                "JOIN NFENTRACAD NFE ON NFE.NUMORD = CPNFE.NUMORD " +
                "JOIN DOCDEORIGEM_R DDO ON DDO.OID = NFE.OIDDOCDEORIGEM " +
                "WHERE NFS.NUMORD = @numOrd",
                dbContext,
                parametros)
            .FirstOrDefault();
    }

    // Dado adicional do usuario. Valor vazio tambem significa "destino nao definido".
    // Falha do use case = warn, tratada como vazio.
    private static string _LerDadoAdicional(int usuarioOid, int definicao, EnterpriseDBContext dbContext)
    {
        // A zero or negative user, such as when no emitter was found, returns empty without
        // querying.
        if (usuarioOid <= 0)
        {
            return string.Empty;
        }

        var resultado = new ObterValorDadoAdicional().Executar(
            new ObterValorDadoAdicionalInput
            {
                RItem = usuarioOid,
                RDefinicao = definicao,
                TipoDado = "C"
            },
            dbContext,
            false);

        if (resultado.Status == StatusOperacao.ERRO)
        {
            Log.Warn($"Falha ao ler o dado adicional {definicao} do usuário {usuarioOid} ({resultado.Erro?.CodigoErro} - {resultado.Erro?.Mensagem}); tratado como vazio.");
            return string.Empty;
        }

        // Any status other than SUCESSO or ERRO is also treated as empty, without a warning.
        if (resultado.Status != StatusOperacao.SUCESSO)
        {
            return string.Empty;
        }

        return (resultado.Resultado?.ValorTexto ?? string.Empty).Trim();
    }

    // Valor do parametro para a filial, sem espacos e em maiusculas.
    private static string _LerParametro(string nomeInterno, int filialOid, EnterpriseDBContext dbContext)
    {
        // Without a filial every parameter reads empty. The automatic path then returns empty and
        // cross-docking is off.
        if (filialOid <= 0)
        {
            return string.Empty;
        }

        var resultado = LeitorDeParametrosDanfe.Ler(nomeInterno, filialOid, dbContext);

        if (resultado.Status == StatusOperacao.ERRO)
        {
            Log.Warn($"Falha ao ler o parâmetro {nomeInterno} da filial {filialOid} ({resultado.Erro?.CodigoErro} - {resultado.Erro?.Mensagem}); tratado como vazio.");
            return string.Empty;
        }

        // As in _LerDadoAdicional, statuses other than SUCESSO fall through to empty silently.
        if (resultado.Status != StatusOperacao.SUCESSO)
        {
            return string.Empty;
        }

        return (resultado.Resultado?.Valor ?? string.Empty).Trim().ToUpperInvariant();
    }
}
