/*
 * Confirms an assembly step for an order number. Executar first validates the input against the
 * database, then opens a transaction, runs _ContinuarAposValidacoes, and commits. Any exception
 * rolls the transaction back and is turned into a failure result. The two lookup delegates
 * (invoice and latest expedition history) are static fields wrapped by MemoizeOneArgument and are
 * keyed on the (NumeroOrdem, dbContext) tuple. The parameter helper reads a per-branch setting.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MontagemMoveis;

public partial class ConfirmarMontagem : IConfirmarMontagem
{
    /// <summary>
    /// Request data; NumeroOrdem and UsuarioOid must pass the checks in _ExecutarValidacoes before
    /// any write happens.
    /// </summary>
    public record Input
    {
        public int NumeroOrdem { get; set; }
        public DateTime DataPrevisaoEntrega { get; set; }
        public string? Responsavel { get; set; }
        public string? Historico { get; set; }
        public int UsuarioOid { get; set; }
    }

    public record Output
    {
        public bool MontagemConfirmada { get; set; }
    }

    /// <summary>
    /// Returns Falha with an E000A error when validation fails, Sucesso with the continuation's
    /// output on success, or the mapped exception result if anything throws.
    /// </summary>
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IObterDataHoraBD obterDataHoraBD,
        Usuario.IObterDadosUsuario obterDadosUsuario)
    {
        try
        {
            if (!_ExecutarValidacoes(input, dbContext, out ErroSistema? erroValidacoes))
                return ResultadoOperacao<Output>.Falha(erroValidacoes!);

            // The transaction opens only after validation passes, so a rejected request returns
            // without ever starting one.
            transactionContext.BeginTransaction(dbContext);

            var resultado = ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, obterDataHoraBD, obterDadosUsuario));

            transactionContext.Commit();

            return resultado;
        }
        catch (Exception ex)
        {
            // Undoes any work done inside the transaction before the exception is converted into a
            // failure result.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    private static bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema? erroSistema)
    {
        // Each rule pairs a predicate with its message. For example, NumeroOrdem 5 fails the
        // second rule, and UsuarioOid 1 passes the third rule even though it is not above 7.
        var retorno = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p is not null, $"Dados de entrada inválidos.")
            .Adicionar(p => p.NumeroOrdem > 7, p => $"Campo \"NumeroOrdem\" deve ser maior que {7}.")
            .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1, p => $"ID [{p.UsuarioOid}] do usuário é inválido.")
            .Adicionar(p => _ObterDadosNotaFiscal((p.NumeroOrdem, dbContext)) is not null, p => $"Nota fiscal [{p.NumeroOrdem}] não encontrada.")
            .Adicionar(p =>
            {
                // The order's most recent expedition history entry must exist and have
                // TipoHistorico "5". Otherwise the check fails with the "Montagem prevista"
                // message.
                DadosHistorico ultimoHistorico = _ObterDadosUltimoHistorico((p.NumeroOrdem, dbContext));
                return ultimoHistorico is not null && ultimoHistorico.TipoHistorico == "5";
            }, "Situação diferente de \"Montagem prevista\".")
            .Executar();

        // The pipeline's message is inserted into the E000A template through the %mensagem
        // placeholder.
        if (!retorno.DadosValidos)
        {
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar(
                    "E000A",
                    new Dictionary<string, string>
                    {
                        ["%mensagem"] = retorno.Mensagem
                    })
            };
            return false;
        }

        erroSistema = null;
        return true;
    }

    /// <summary>
    /// Returns the first outgoing invoice with the given NumeroOrdem, or null when there is none.
    /// The caller checks it for null.
    /// </summary>
    private static readonly Func<(int NumeroOrdem, EnterpriseDBContext dbContext), DadosNotaFiscal> _ObterDadosNotaFiscal =
        new MemoizeOneArgument<(int NumeroOrdem, EnterpriseDBContext dbContext), DadosNotaFiscal>(((int NumeroOrdem, EnterpriseDBContext dbContext) p) =>
        {
            (int numeroOrdem, EnterpriseDBContext dbContext) = p;

            var retorno = dbContext
                .NotasFiscaisSaidas
                .Where(p => p.NumeroOrdem == numeroOrdem)
                .Select(p => new DadosNotaFiscal
                {
                    NumeroOrdem = p.NumeroOrdem,
                    CodigoFilial = p.CodigoFilial,
                    NumeroNota = p.NumeroNota.TrimEnd(),
                    Serie = p.Serie.TrimEnd(),
                    NumeroPedido = p.NumeroPedido
                })
                .FirstOrDefault();
            return retorno;
        }).Memoize();

    /// <summary>
    /// Returns true only when the DEL_EXPEDICCAD_ENTREGA_MONTAGEM parameter for this branch equals
    /// "M", ignoring case. For example, "m" gives true, while a null or any other value gives
    /// false.
    /// </summary>
    private static bool _ObterParametroEncerrarProcessoExpedicaoConfirmacaoMontagem(int filialOid, EnterpriseDBContext dbContext)
    {
        var obterParametroInput = new ObterParametroInput { NomeInterno = "DEL_EXPEDICCAD_ENTREGA_MONTAGEM", OidItem = filialOid };
        var obterParametrosUCase = new Parametro.ObterParametros();
        var resultadoObterParametro = obterParametrosUCase.Executar(obterParametroInput, dbContext, true);
        ObterParametroOutput? parametro = resultadoObterParametro.RBang();

        string? valor = parametro?.Valor;
        if (valor is not null && string.Compare(valor, "M", ignoreCase: true) == 0)
        {
            return true;
        }

        return false;
    }

    private record DadosNotaFiscal
    {
        public int NumeroOrdem { get; set; }
        public string CodigoFilial { get; set; }
        public string NumeroNota { get; set; }
        public string Serie { get; set; }
        public int NumeroPedido { get; set; }
    }

    /// <summary>
    /// Picks the latest history row for the order. Rows are sorted by DataHistorico descending, and
    /// ties are broken by the higher TipoHistorico string. Returns null when the order has no
    /// history.
    /// </summary>
    private static readonly Func<(int NumeroOrdem, EnterpriseDBContext dbContext), DadosHistorico> _ObterDadosUltimoHistorico =
        new MemoizeOneArgument<(int NumeroOrdem, EnterpriseDBContext dbContext), DadosHistorico>(((int NumeroOrdem, EnterpriseDBContext dbContext) p) =>
        {
            (int numeroOrdem, EnterpriseDBContext dbContext) = p;

            var retorno = dbContext
                .HistoricosAtendimentosExpedicao
                .Where(p => p.NumeroOrdem == numeroOrdem)
                .OrderByDescending(q => q.DataHistorico)
                .ThenByDescending(q => q.TipoHistorico)
                .Select(p => new DadosHistorico
                {
                    TipoHistorico = p.TipoHistorico.TrimEnd(),
                    CodigoTransportadora = p.CodigoTransportadora.TrimEnd(),
                    NumeroOrdemMontagem = p.NumeroOrdemMontagem
                })
                .FirstOrDefault();
            return retorno;
        }).Memoize();

    private record DadosHistorico
    {
        public string TipoHistorico { get; set; }
        public string CodigoTransportadora { get; set; }
        /// <summary>
        /// Nullable because a history row may carry no assembly order number.
        /// </summary>
        public int? NumeroOrdemMontagem { get; set; }
    }
}
