/*
 * Records a history row for an existing electronic invoice event. Executar first validates the
 * input and confirms the event exists, returning an E000A failure without opening a transaction if
 * any rule fails. On success it opens a transaction, inserts a history row copied from the event
 * and the input, and commits. Any exception rolls back and is turned into a failure result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.EntityFrameworkCore;

using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.EventoNFe;

public partial class GravarHistoricoEventoNFe : IGravarHistoricoEventoNFe
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDataHoraBD obterDataHoraBD)
    {
        try
        {
            // Validation runs before BeginTransaction, so invalid input returns a failure without
            // a transaction being opened.
            if (!_ExecutarValidacoes(input, dbContext, out var erroSistema))
                return ResultadoOperacao<Output>.Falha(erroSistema);

            transactionContext.BeginTransaction(dbContext);
            var resultado = ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, obterDataHoraBD));
            transactionContext.Commit();
            return resultado;
        }
        catch (Exception ex)
        {
            // Also reached when SaveChanges throws, so the inserted history row is discarded
            // rather than committed.
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    /// <summary>
    /// Looks up the event by id in the given context; validation and the insert step call it with
    /// the same (id, context) key.
    /// </summary>
    private readonly Func<(int eventoId, EnterpriseDBContext dbContext), EventoNotaFiscalEletronica> _ObterEventoNotaFiscalEletronica =
        new MemoizeOneArgument<(int eventoId, EnterpriseDBContext dbContext), EventoNotaFiscalEletronica>(
            p =>
            {
                var (eventoId, dbContext) = p;
                // AsNoTracking keeps the event out of the change tracker, so SaveChanges later
                // only writes the new history row. FirstOrDefault yields null for an unknown id,
                // which the last validation rule reports.
                return dbContext.EventosNotaFiscalEletronica.AsNoTracking().FirstOrDefault(p => p.Id == eventoId);
            }).Memoize();

    private bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema erroSistema)
    {
        var resultadoValidacao = new PipelineValidacoes<Input>(input)
                                                             .Adicionar(p => p is not null,
                                                                        "Dados de entrada inválidos.")
                                                             .Adicionar(p => p.UsuarioOid > 7 || p.UsuarioOid == 1,
                                                                        p => $"ID [{p.UsuarioOid}] do usuário é inválido.")
                                                             .Adicionar(p => Enum.IsDefined(input.Operacao),
                                                                        p => $"Operação [{p.Operacao}] inválida.")
                                                             .Adicionar(p => _ObterEventoNotaFiscalEletronica((input.EventoId, dbContext)) is not null,
                                                                        p => $"ID do evento [{p.EventoId}] não localizado.")
                                                             .Executar();
        if (!resultadoValidacao.DadosValidos)
        {
            // The pipeline's combined message is substituted for the %mensagem placeholder of the
            // E000A error text.
            erroSistema = new ErroSistema
                          {
                              CodigoErro = "E000A",
                              Mensagem = new Erros.ObterMensagemErro().Executar("E000A",
                                                                                new Dictionary<string, string>
                                                                                {
                                                                                    ["%mensagem"] = resultadoValidacao.Mensagem,
                                                                                })
                          };
            return false;
        }
        erroSistema = null;
        return true;
    }

    private Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
    {
        // The event is known to exist here, because validation rejected missing ids.
        var evento = _ObterEventoNotaFiscalEletronica((input.EventoId, dbContext));
        var historico = new EventoNotaFiscalEletronicaHistorico
                        {
                            IdEventoNotaFiscalEletronica = evento.Id,
                            NumeroOrdem = evento.NumeroOrdem,
                            DataHoraProcessamento = obterDataHoraBD.Executar(dbContext),
                            CodigoStatus = input.CodigoStatus,
                            CodigoMensagemInconsistencia = input.CodigoMensagemInconsistencia,
                            Historico = input.Historico,
                            Operacao = input.Operacao,
                            UsuarioOid = input.UsuarioOid,
                        };
        dbContext.HistoricosEventoNotaFiscalEletronica.Add(historico);
        // Writes inside the transaction opened in Executar, so the row only becomes durable at
        // Commit.
        dbContext.SaveChanges();
        // Gravou is only ever set to true; failures reach the caller as exceptions handled in
        // Executar.
        return new Output
               {
                   Gravou = true,
               };
    }
}
