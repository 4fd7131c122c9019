/*
 * Reverses a confirmed assembly forecast for an order: it validates the input and the stored order
 * state, then runs the remaining work inside a database transaction. Validation checks the input
 * and queries the invoice, expedition and history tables through memoized lookups keyed on the
 * order number and context. Only after every check passes is the transaction opened. On success
 * the work is committed. Any exception rolls back and is converted into a failed result.
 */
using System.Collections.Generic;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Microsoft.EntityFrameworkCore;
using Enterprise.Models;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Utils;
using System.Linq.Expressions;
using System;
using System.Linq;

namespace Enterprise.UseCases.MontagemMoveis;

public partial class ConfirmarEstornoPrevisaoMontagem : IConfirmarEstornoPrevisaoMontagem
{
    /// <summary>
    /// Trimmed projection of the outgoing invoice row for one order, built by
    /// _ObterDadosNotaFiscal.
    /// </summary>
    private record DadosNotaFiscal
    {
        public int NumeroOrdem { get; set; }
        public string CodigoFilial { get; set; }
        public string NumeroNota { get; set; }
        public string Serie { get; set; }
        public int NumeroPedido { get; set; }
    }

    /// <summary>
    /// Latest history entry for an order; TipoHistorico decides whether the order is still in the
    /// state that can be reversed.
    /// </summary>
    private record DadosHistorico
    {
        public string TipoHistorico { get; set; }
        public string CodigoTransportadora { get; set; }
    }

    public record Output
    {
        public bool EstornoConfirmado { get; set; }
    }

    public record Input
    {
        public int NumeroOrdem { get; set; }
        public DateTime DataEntrega { get; set; }
        public string ResponsavelEntrega { get; set; }
        public string Historico { get; set; }
        public int UsuarioOid { get; set; }
    }

    /// <summary>
    /// Returns Falha with an E000A error when validation fails; otherwise returns Sucesso wrapping
    /// the post-validation result, or the mapped exception result.
    /// </summary>
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDataHoraBD obterDataHoraBD)
    {
        try
        {
            // Validation runs before BeginTransaction, so invalid input returns without opening a
            // transaction.
            if (!_ExecutarValidacoes(input, dbContext, out ErroSistema erroSistema)) return ResultadoOperacao<Output>.Falha(erroSistema);

            transactionContext.BeginTransaction(dbContext);

            // The result is built before Commit, so if Commit throws, the catch still rolls back
            // and no success is returned.
            var retorno = ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, obterDataHoraBD));

            transactionContext.Commit();

            return retorno;
        }
        catch (Exception ex)
        {
            transactionContext.Rollback();

            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    private static bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema erroSistema)
    {
        // Checks are added in order, and the null check comes first because every later lambda
        // dereferences p.
        var resultadoValidacoes = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p is not null, "Dados de entrada inválidos.", null)
            .Adicionar(p => p.NumeroOrdem > 7, p => $"Campo \"{nameof(Input.NumeroOrdem)}\" deve ser maior que {7}.", null)
            .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1, p => $"ID [{p.UsuarioOid}] do usuário é inválido.", null)
            .Adicionar(p => _ObterDadosNotaFiscal((p.NumeroOrdem, dbContext)) is not null, p => $"Nota fiscal [{p.NumeroOrdem}] não encontrada.", null)
            .Adicionar(p => dbContext.Expedicoes.Any(q => q.NumeroOrdemNota == p.NumeroOrdem && q.TipoEntrega != "E"), "Nota fiscal não cadastrada como entrega futura.", null)
            .Adicionar(p => {
                // Only the newest history entry counts; an order with no history fails this check.
                var modelHistorico = _ObterDadosUltimoHistorico((p.NumeroOrdem, dbContext));

                return modelHistorico is not null && modelHistorico.TipoHistorico == "5";
            }, "Situação diferente de \"Montagem prevista\".", null)
            .Executar();

        if (!resultadoValidacoes.DadosValidos)
        {
            // The pipeline's message is inserted into the E000A template through the %mensagem
            // placeholder.
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { ["%mensagem"] = resultadoValidacoes.Mensagem }),
            };

            return false;
        }

        erroSistema = null;
        return true;
    }

    /// <summary>
    /// Returns null when no invoice row matches; trailing spaces are trimmed from the note number
    /// and series.
    /// </summary>
    private static readonly Func<(int NumeroOrdem, EnterpriseDBContext dbContext), DadosNotaFiscal> _ObterDadosNotaFiscal = new MemoizeOneArgument<(int NumeroOrdem, EnterpriseDBContext dbContext), DadosNotaFiscal>(p =>
    {
        var (numeroOrdem, dbContext) = p;

        return dbContext.NotasFiscaisSaidas.Where(p => p.NumeroOrdem == numeroOrdem).Select(p => new DadosNotaFiscal
        {
            NumeroOrdem = p.NumeroOrdem,
            CodigoFilial = p.CodigoFilial,
            NumeroNota = p.NumeroNota.TrimEnd(),
            Serie = p.Serie.TrimEnd(),
            NumeroPedido = p.NumeroPedido,
        }).FirstOrDefault();
    }).Memoize();

    /// <summary>
    /// Newest entry by DataHistorico; when two entries share a date, the higher TipoHistorico wins;
    /// null when the order has no history.
    /// </summary>
    private static readonly Func<(int NumeroOrdem, EnterpriseDBContext dbContext), DadosHistorico> _ObterDadosUltimoHistorico = new MemoizeOneArgument<(int NumeroOrdem, EnterpriseDBContext dbContext), DadosHistorico>(p =>
    {
        var (numeroOrdem, dbContext) = p;

        return dbContext.HistoricosAtendimentosExpedicao
            .Where(p => p.NumeroOrdem == numeroOrdem)
            .OrderByDescending(p => p.DataHistorico)
            .ThenByDescending(p => p.TipoHistorico)
            .Select(p => new DadosHistorico
            {
                TipoHistorico = p.TipoHistorico.TrimEnd(),
                CodigoTransportadora = p.CodigoTransportadora.TrimEnd(),
            })
            .FirstOrDefault();
    }).Memoize();

    /// <summary>
    /// Looks up the name in Itens by Oid with trailing spaces trimmed, or null when no row matches.
    /// </summary>
    private static readonly Func<(int UsuarioOid, EnterpriseDBContext dbContext), string> _ObterNomeUsuario = new MemoizeOneArgument<(int UsuarioOid, EnterpriseDBContext dbContext), string>(p =>
    {
        var (usuarioOid, dbContext) = p;

        return dbContext.Itens.Where(p => p.Oid == usuarioOid).Select(p => p.Nome.TrimEnd()).FirstOrDefault();
    }).Memoize();
}
