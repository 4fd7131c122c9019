/*
 * Moves one incoming note from situation 1 (awaiting conference) to A (in use on the collector)
 * and reserves it for the calling user. Executar opens a transaction and runs _ExecutarValidacoes,
 * which checks four conditions. The number must be positive, the note must exist, there must be no
 * NFENTRACAD exclusivity record for it, and its latest entry log must be in
 * AGUARDANDO_CONFERENCIA_MERCADORIA. When all four hold, _ContinuarAposValidacoes creates the
 * exclusivity record, and then _GravarLogs appends an entry/exit log row and an audit row.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.ControleExclusividade;
using Enterprise.UseCases.ControleExclusividade.Contratos;
using Enterprise.Utils;
using static Enterprise.Utils.Constantes;
using LogOperacao = Enterprise.Models.LogOperacao; // a entidade, não Constantes.LogOperacao
using Enterprise.Validacoes;

namespace Enterprise.UseCases.NotasFiscaisEntrada;

public class AlterarStatusParaEmConferenciaColetor
{
    public ResultadoOperacao<bool> Executar(int numeroOrdem, EnterpriseDBContext dbContext, ITransactionContext transactionContext, int oidUsuario)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            // Validações
            var resultadoValidacao = _ExecutarValidacoes(numeroOrdem, dbContext);
            
            // A validation failure returns E000A, with the pipeline message put in place of
            // %mensagem.
            var resultado = resultadoValidacao.DadosValidos
                ? _ContinuarAposValidacoes(numeroOrdem, dbContext, oidUsuario, transactionContext)
                : new ResultadoOperacao<bool>
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new UseCases.Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                        {
                            {"%mensagem", resultadoValidacao.Mensagem}
                        })
                    }
                };

            // Runs on every path that does not throw, including a refused reservation, whose
            // result is passed back as-is.
            transactionContext.Commit();
            return resultado;
        }
        catch (Exception e)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
        }
    }

    public ResultadoValidacao<bool> _ExecutarValidacoes(int numeroOrdem, EnterpriseDBContext dbContext)
    {
        return new PipelineValidacoes<bool>(Dados:false)
            .Adicionar(
                _ => numeroOrdem > 0,
                _ => "Número Ordem deve ser maior que 0"
            )
            .Adicionar(
                _ => dbContext.NotasFiscaisEntradas.Where(x => x.NumeroOrdem == numeroOrdem).SingleOrDefault() is not null,
                _ => "Nota fiscal não encontrada."
            )
            .Adicionar(
                _ => dbContext.ControleExclusividades.Where(i => i.NomeTabela == "NFENTRACAD" && i.Documento == numeroOrdem.ToString()).SingleOrDefault() is null,
                _ => "Nota fiscal em uso por outro usuário."
            )
            .Adicionar(
                _ => _ObterUltimoLogNotaEntrada((numeroOrdem, dbContext))?.SituacaoNota == SituacaoConferenciaNotaFiscal.AGUARDANDO_CONFERENCIA_MERCADORIA,
                _ => "Nota fiscal não está aguardando conferência no ERP (Situação = 1)."
            )
            .Executar();
    }

    private void _GravarLogOperacaoEntradaESaida(int numeroOrdem, EnterpriseDBContext dbContext, int? oidUsuario)
    {
        // Same lookup used in validation, which already required a row to exist.
        var logNotaEntrada = _ObterUltimoLogNotaEntrada((numeroOrdem, dbContext));

        // Copies the latest log's identifying fields under the new situation ENVIO_PARA_COLETOR,
        // appending history instead of editing the previous row.
        var logOperacaoEntradaSaida = new LogOperacaoEntradaSaida
        {
            DataHora = new ObterDataHoraBD().Executar(dbContext),
            EstNota = logNotaEntrada.EstNota,
            FilialAdicional = logNotaEntrada.FilialAdicional,
            FilialAtualizada = logNotaEntrada.FilialAtualizada,
            FilialNotaFiscal = logNotaEntrada.FilialNotaFiscal,
            NumeroOrdem = logNotaEntrada.NumeroOrdem,
            TipoNotaFiscal = logNotaEntrada.TipoNotaFiscal,
            OidUsuario = oidUsuario,
            SituacaoNota = Enterprise.Utils.Constantes.SituacaoConferenciaNotaFiscal.ENVIO_PARA_COLETOR
        };

        dbContext.Add(logOperacaoEntradaSaida);
        dbContext.SaveChanges();
    }
    
    private void _GravarLogOperacao(int numeroOrdem, EnterpriseDBContext dbContext, int oidUsuario)
    {
        // Validation confirmed exactly one such note, so the fields below are read without a null
        // check.
        var notaFiscalEntrada = dbContext.NotasFiscaisEntradas.Where(x => x.NumeroOrdem == numeroOrdem).SingleOrDefault();

        // Audit row: NFENTRACAD matches the exclusivity table name, and the fixed Opcao and
        // Referencia texts describe the 1-to-A change.
        LogOperacao logOperacao = new()
        {
            Oid = new GerarOid().Executar<LogOperacao>(dbContext),
            Data = new ObterDataHoraBD().Executar(dbContext),
            NumeroOrdem = notaFiscalEntrada.NumeroOrdem,
            Arquivo = "NFENTRACAD",
            UsuarioOid = oidUsuario,
            CodigoOperacao = "A",
            Opcao = "APP conferência - API Rest Legado/[EmUsoParaConferenciaNoColetor]",
            CodigoFilial = notaFiscalEntrada.CodigoFilial,
            NumeroDocumento = notaFiscalEntrada.NumeroNota,
            Referencia = "APP Conferência - Situação de conferência alterado de 1 (ag conferência) para A (em uso no coletor)",
            ClienteOid = 7,
            CodigoProduto = "",
            Sistema = "API",
            HistoricoAlteracao = ""
        };

        dbContext.Add(logOperacao);
        dbContext.SaveChanges();
    }

    public ResultadoOperacao<bool> _ContinuarAposValidacoes(int numeroOrdem, EnterpriseDBContext dbContext, int oidUsuario, ITransactionContext transactionContext)
    {
        // The reservation is made before any log is written, so a reservation that does not report
        // SUCESSO skips both logs.
        var controleExclusividade = new GerarControleExclusividade().Executar(new ControleExclusividadeInput()
        {
            NomeTabela = "NFENTRACAD",
            Chave = numeroOrdem.ToString(),
            OidUsuario = oidUsuario
        }, dbContext, transactionContext);

        // Example: a reservation returning ERRO sends that same ERRO result back to Executar,
        // unchanged.
        return controleExclusividade.Status != StatusOperacao.SUCESSO ? controleExclusividade : _GravarLogs(numeroOrdem, dbContext, oidUsuario);
    }

    public ResultadoOperacao<bool> _GravarLogs(int numeroOrdem, EnterpriseDBContext dbContext, int oidUsuario)
    {
        // Entry/exit log first, then the audit log, both inside the caller's transaction.
        _GravarLogOperacaoEntradaESaida(numeroOrdem, dbContext, oidUsuario);
        _GravarLogOperacao(numeroOrdem, dbContext, oidUsuario);
        return new ResultadoOperacao<bool>
        {
            Resultado = true,
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }

    /// <summary>
    /// Finds the latest entry-type ("E") log: newest DataHora first, with NumeroOperacao breaking
    /// ties; null when the note has no such log, which fails validation.
    /// </summary>
    private Func<(int numeroOrdem, EnterpriseDBContext dbContext), LogOperacaoEntradaSaida>
        _ObterUltimoLogNotaEntrada = new MemoizeOneArgument<(int numeroOrdem, EnterpriseDBContext dbContext), LogOperacaoEntradaSaida>(
            input => input.dbContext.LogsOperacaoEntradaSaida
                .Where(x => x.NumeroOrdem == input.numeroOrdem && x.TipoNotaFiscal == "E")
                .OrderByDescending(x => x.DataHora)
                .ThenByDescending(x => x.NumeroOperacao)
                .FirstOrDefault()
        ).Memoize();
}
