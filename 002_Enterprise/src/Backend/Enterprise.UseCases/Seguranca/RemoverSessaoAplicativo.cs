/*
 * Ends an application session found through a token hash, all inside one transaction. It checks
 * the application id, then takes the newest web.TokenUsuario row for that hash to find the
 * session. It closes the matching open session and expires that session's tokens. If no other
 * application session in the same usage session is still open, it closes the usage session too.
 * Changes are saved before the connection tracker is told to drop the session, and any exception
 * rolls the transaction back and becomes an error result. A missing token or an already closed
 * session returns success with LogoffRealizado false, so repeated logoffs do not fail.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Utils.Licenciamento;
using Enterprise.UseCases.Erros;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Seguranca;

public class RemoverSessaoAplicativo
{
    /// <summary>
    /// LogoffRealizado is true only when an open session was found and closed; the no-op success
    /// paths return false.
    /// </summary>
    public record RemoverSessaoAplicativoOutput { public bool LogoffRealizado { get; set; } }
    public record RemoverSessaoAplicativoInput
    {
        public int OidAplicativo { get; set; }
        public string Token { get; set; } = null!;
        /// <summary>
        /// Optional encoded licensing data; when it is not empty it also narrows the session lookup
        /// to the matching station.
        /// </summary>
        public string? DadosLicenciamento { get; set; }
    }

    // Row mapping para queries SQL dinâmicas
    private record TokenUsuarioRow(int Codigo, string Hash, int SessaoAplicativo);

    /// <summary>
    /// Registra o Término da SessaoAplicativo E da SessaoDeUso correspondente (se esta
    /// foi a última ativa). A SessaoAplicativo é resolvida via web.TokenUsuario filtrada por Hash.
    /// </summary>
    public ResultadoOperacao<RemoverSessaoAplicativoOutput> Executar(RemoverSessaoAplicativoInput dados, EnterpriseDBContext _dbContext, ITransactionContext _transactionContext, ISessaoAplicativoConexaoTracker _tracker)
    {
        try
        {
            // The transaction covers both the validation reads and the writes that follow.
            _transactionContext.BeginTransaction(_dbContext);
            var validacoesOutput = _ExecutarValidacoes(dados, _dbContext);
            ResultadoOperacao<RemoverSessaoAplicativoOutput> resultadoOperacao = validacoesOutput.DadosValidos
                ? _ContinuarAposValidacoes(dados, _dbContext, _tracker)
                : new ResultadoOperacao<RemoverSessaoAplicativoOutput> { Resultado = null, Status = StatusOperacao.ERRO, Erro = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { { "%mensagem", validacoesOutput.Mensagem } }) } };
            // Commit runs on the invalid path too, but nothing has been written at that point.
            _transactionContext.Commit();
            return resultadoOperacao;
        }
        catch (Exception ex)
        {
            _transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<RemoverSessaoAplicativoOutput>.Obter(ex);
        }
    }

    public ResultadoValidacao<RemoverSessaoAplicativoInput> _ExecutarValidacoes(RemoverSessaoAplicativoInput dados, EnterpriseDBContext dbContext)
    {
        var validacoes = new PipelineValidacoes<RemoverSessaoAplicativoInput>(dados);
        // This is the only rule: OidAplicativo must be greater than 7, so 7 fails and 8 passes.
        validacoes.Adicionar((_) => dados.OidAplicativo > 7, mensagem: "OidAplicativo Inválido.");
        return validacoes.Executar();
    }

    public ResultadoOperacao<RemoverSessaoAplicativoOutput> _ContinuarAposValidacoes(RemoverSessaoAplicativoInput dados, EnterpriseDBContext dbContext, ISessaoAplicativoConexaoTracker tracker)
    {
        // 1. Decodifica estacao para match com a SessaoAplicativo
        string estacao = string.Empty;
        // The station string is "machine[login]" and prefers MaquinaRemota; with MaquinaRemota
        // null, Maquina "PC01" and Usuario "user1" it becomes "PC01[user1]". If decoding gives
        // null, estacao stays empty.
        var dadosLicenciamento = DecodificarDadosLicenciamento._(dados.DadosLicenciamento);
        if (dadosLicenciamento != null)
        {
            string nomeCompletoMaquina = dadosLicenciamento.MaquinaRemota ?? dadosLicenciamento.Maquina;
            string loginWindows = dadosLicenciamento.Usuario;
            estacao = $"{nomeCompletoMaquina}[{loginWindows}]";
        }

        // One timestamp is used for both Termino values, so the session and its usage session
        // close at the same instant.
        DateTime agora = DateTime.Now;

        // 2. Resolve a SessaoAplicativo a partir do Hash do token em web.TokenUsuario.
        const string sqlResolverOid = @"SELECT TOP 1 Codigo, Hash, SessaoAplicativo
                         FROM web.TokenUsuario
                         WHERE Hash = '{0}'
                         AND SessaoAplicativo IS NOT NULL
                         ORDER BY Codigo DESC";
        // Single quotes are doubled so the token stays inside the SQL literal ("a'b" becomes
        // 'a''b'); a null token formats as an empty string.
        string sqlLogin = string.Format(sqlResolverOid, dados.Token?.Replace("'", "''"));
        // TOP 1 with ORDER BY Codigo DESC picks the newest token row. Missing or null columns map
        // to 0 or "" through the helpers below.
        var tokenRow = ExecutarSQL.DictAsObject(sqlLogin, dbContext)
            .Select(row => new TokenUsuarioRow(
                Codigo: GetIntValue(row, "Codigo"),
                Hash: GetStringValue(row, "Hash"),
                SessaoAplicativo: GetIntValue(row, "SessaoAplicativo")
            ))
            .FirstOrDefault();

        // A null SessaoAplicativo column arrives as 0 from GetIntValue, so it is treated like a
        // missing row.
        if (tokenRow == null || tokenRow.SessaoAplicativo == 0)
        {
            // Nao encontrou token ou SessaoAplicativo nula — idempotente, sem erro
            return new ResultadoOperacao<RemoverSessaoAplicativoOutput>
            {
                Resultado = new RemoverSessaoAplicativoOutput { LogoffRealizado = false },
                Status = StatusOperacao.SUCESSO,
                Erro = null
            };
        }

        int oidSessaoAplicativo = tokenRow.SessaoAplicativo;

        // 3. Com a SessaoAplicativo resolvida, busca a sessao em aberto (com a SessaoDeUso)
        IQueryable<SessaoAplicativo> sessoesQuery = dbContext.SessoesAplicativo
            .Include(sa => sa.SessaoDeUso)
            .Where(sa => sa.Termino == null && sa.OidAplicativo == dados.OidAplicativo && sa.Oid == oidSessaoAplicativo);

        // The station filter applies only when DadosLicenciamento is given; if it was given but
        // did not decode, only sessions whose Estacao is empty can match.
        if (!string.IsNullOrEmpty(dados.DadosLicenciamento))
            sessoesQuery = sessoesQuery.Where(sa => sa.Estacao == estacao);

        // The Oid filter already limits the query to at most one row, so the ordering just takes
        // that row.
        SessaoAplicativo? sessaoAplicativoPath1 = sessoesQuery.OrderByDescending(sa => sa.Oid).FirstOrDefault();
        if (sessaoAplicativoPath1 == null)
        {
            // Idempotente — se sessao ja foi fechada ou nao existe, SUCESSO sem erro
            return new ResultadoOperacao<RemoverSessaoAplicativoOutput>
            {
                Resultado = new RemoverSessaoAplicativoOutput { LogoffRealizado = false },
                Status = StatusOperacao.SUCESSO,
                Erro = null
            };
        }

        // SessaoDeUso comes from the Include; both Termino changes stay in memory until
        // SaveChanges.
        SessaoDeUso sessaoUsoPath1 = sessaoAplicativoPath1.SessaoDeUso;
        sessaoAplicativoPath1.Termino = agora;

        // Expira o token para aquela SessaoAplicativo específica.
        AjustarExpiracaoTokenSessao(oidSessaoAplicativo, dbContext);

        // 4. Se nao existir outra SessaoAplicativo ativa no mesmo SessaoDeUso, termina o SessaoDeUso tambem.
        bool existeOutraSessaoAbertaNoMesmoUso1 = dbContext.SessoesAplicativo
            .Any(sa => sa.Termino == null && sa.Oid != sessaoAplicativoPath1.Oid && sa.SessaoDeUsoOid == sessaoUsoPath1.Oid);

        // This query runs in the database and excludes the current session by Oid, so the unsaved
        // Termino on it does not affect the result.
        if (!existeOutraSessaoAbertaNoMesmoUso1)
        {
            sessaoUsoPath1.Termino = agora;
            // Closing the usage session also sets its Situacao to NAO_LICENCIADO.
            sessaoUsoPath1.Situacao = SituacaoSessaoDeUsoEnum.NAO_LICENCIADO;
        }

        // Saving happens before the tracker call. If SaveChanges throws, the catch rolls back and
        // the tracker still holds the session.
        dbContext.SaveChanges();

        // Libera a sessao no tracker de conexoes.
        tracker.RemoverSessaoAplicativo(oidSessaoAplicativo);

        return new ResultadoOperacao<RemoverSessaoAplicativoOutput>
        {
            Resultado = new RemoverSessaoAplicativoOutput { LogoffRealizado = true },
            Status = StatusOperacao.SUCESSO,
            Erro = null
        };
    }

    /// <summary>
    /// Seta Expiracao = DATEADD(DAY, -1, GETDATE()) no web.TokenUsuario cujo campo
    /// SessaoAplicativo corresponda ao Oid da SessaoAplicativo informada.
    /// </summary>
    private void AjustarExpiracaoTokenSessao(int oidSessaoAplicativo, EnterpriseDBContext dbContext)
    {
        // This updates every token row linked to the session, not only the one matched by hash.
        // Expiracao is set to one day before the database server's current time.
        string sqlExpirarToken = $@"
                UPDATE web.TokenUsuario
                SET Expiracao = DATEADD(DAY, -1, GETDATE())
                WHERE SessaoAplicativo = {oidSessaoAplicativo}";
        ExecutarSQL.Executar(dbContext, sqlExpirarToken);
    }

    // Aux: extrai valores de Dictionary<string,object> de forma type-safe.
    private static string GetStringValue(Dictionary<string, object> row, string key)
    {
        // A missing or null key gives ""; any other value becomes its trimmed text.
        if (!row.ContainsKey(key) || row[key] == null) return "";
        return row[key]?.ToString()?.Trim() ?? "";
    }

    private static int GetIntValue(Dictionary<string, object> row, string key)
    {
        if (!row.ContainsKey(key) || row[key] == null) return 0;
        // Convert.ToInt32 throws on non-numeric values, and Executar's catch turns that into an
        // error result.
        return Convert.ToInt32(row[key]);
    }
}
