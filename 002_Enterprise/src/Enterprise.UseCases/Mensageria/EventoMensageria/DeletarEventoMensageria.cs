/*
 * Deletes a messaging event by Id inside a transaction. Executar begins the transaction and
 * validates three things: the event exists, it is not internal, and no message template references
 * it. Only then does it remove the event and save. A validation failure becomes an E000A error,
 * and an exception rolls back and is mapped by ObterResultadoOperacaoParaExcecao. The event lookup
 * _ObterEvento is used by both the validation and delete steps.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Mensageria.EventoMensageria;

public class DeletarEventoMensageria
{
    public ResultadoOperacao<DeletarEventoMensageriaOutput> Executar(
        int id,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext)
    {
        try
        {
            transactionContext.BeginTransaction(dbContext);

            ResultadoValidacao<int> validacoes = _ExecutarValidacoes(id, dbContext);

            ResultadoOperacao<DeletarEventoMensageriaOutput> resultado;

            if (validacoes.DadosValidos)
            {
                resultado = _ContinuarAposValidacao(id, dbContext);
            }
            else
            {
                resultado = new ResultadoOperacao<DeletarEventoMensageriaOutput>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                        {
                            { "%mensagem", validacoes.Mensagem }
                        })
                    }
                };
            }

            // Commit runs on both the success path and the validation-failure path; on the failure
            // path no change has been made.
            transactionContext.Commit();

            return resultado;
        }
        catch (Exception ex)
        {
            transactionContext.Rollback();

            return ObterResultadoOperacaoParaExcecao<DeletarEventoMensageriaOutput>.Obter(ex);
        }
    }

    public ResultadoValidacao<int> _ExecutarValidacoes(
        int id,
        EnterpriseDBContext dbContext)
    {
        Models.EventoMensageria? evento = _ObterEvento((id, dbContext));

        // Computed eagerly before the pipeline. The && skips the template query when the event is
        // missing, so a missing event yields false instead of querying with a null event.
        bool possuiModeloMensagem = evento is not null && dbContext
            .ModelosMensagens
            .AsNoTracking()
            .Any(m => m.IdEvento == evento.Id);

        PipelineValidacoes<int> validacoes = new(id);

        // Interno != true also passes when evento is null, which leaves the missing-event case to
        // the first rule's message.
        validacoes = validacoes
            .Adicionar(_ => evento is not null,
                _ => $"ID [{id}] não cadastrado.")
            .Adicionar(_ => evento?.Interno != true,
                _ => $"ID [{id}] é um evento interno e não pode ser excluído.")
            .Adicionar(_ => possuiModeloMensagem is false,
                _ => "Evento possui modelo de mensagem cadastrado por isso não pode ser excluído.");

        return validacoes.Executar();
    }

    public ResultadoOperacao<DeletarEventoMensageriaOutput> _ContinuarAposValidacao(
        int id,
        EnterpriseDBContext dbContext)
    {
        // The ! holds because Executar calls this only after the existence rule has passed.
        Models.EventoMensageria evento = _ObterEvento((id, dbContext))!;

        // Remove marks the entity deleted and SaveChanges issues the delete within the
        // transaction. A database failure here throws into the rollback in Executar.
        dbContext.EventosMensagerias.Remove(evento);
        dbContext.SaveChanges();

        var resultado = new ResultadoOperacao<DeletarEventoMensageriaOutput>
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = new DeletarEventoMensageriaOutput
            {
                Excluido = true
            },
            Erro = null
        };

        return resultado;
    }

    /// <summary>
    /// Event lookup by Id through MemoizeOneArgument, keyed on (id, dbContext); SingleOrDefault
    /// returns null when nothing matches.
    /// </summary>
    private Func<(int id, EnterpriseDBContext dbContext), Models.EventoMensageria?>
        _ObterEvento = new MemoizeOneArgument<(int id, EnterpriseDBContext dbContext), Models.EventoMensageria?>(
            input =>
            {
                return input.dbContext
                    .EventosMensagerias
                    .SingleOrDefault(e => e.Id == input.id);
            })
            .Memoize();
}
