/*
 * Deletes one electronic invoice event and its detail rows, after checking the input and recording
 * a history entry. Executar validates first, outside any transaction, then opens a transaction on
 * the shared context. It writes the history through the injected recorder and removes the rows
 * with set-based deletes. The event lookup is one delegate, used by both validation and deletion.
 * Any exception triggers a rollback and is mapped to a failed result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.EventoNFe;

public class ExcluirEventoNFe : IExcluirEventoNFe
{
    public record Input
    {
        public int EventoId { get; set; }
        public int UsuarioOid { get; set; }
    }

    public record Output
    {
        public bool Excluiu { get; set; }
    }

    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext,
        ITransactionContext transactionContext, IObterDataHoraBD obterDataHoraBD,
        IGravarHistoricoEventoNFe gravarHistoricoEventoNFe)
    {
        try
        {
            if (!_ExecutarValidacoes(input, dbContext, out var erroSistema))
                return ResultadoOperacao<Output>.Falha(erroSistema);

            // The transaction starts only after validation passes, so a rejected request changes
            // nothing.
            transactionContext.BeginTransaction(dbContext);
            var resultado = ResultadoOperacao<Output>.Sucesso(
                _ContinuarAposValidacoes(input, dbContext, transactionContext, obterDataHoraBD,
                    gravarHistoricoEventoNFe));
            // Commit follows both the history write and the deletes, so they persist together or
            // not at all.
            transactionContext.Commit();

            return resultado;
        }
        catch (Exception ex)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    private bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema? erroSistema)
    {
        var validacao = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p is not null, "Dados de entrada inválidos.")
            .Adicionar(p => p.UsuarioOid is > 7 or 1, p => $"ID [{p.UsuarioOid}] do usuário é inválido.")
            .Adicionar(p => _ObterEventoNotaFiscalEletronica((p.EventoId, dbContext)) is not null,
                p => $"ID do evento [{p.EventoId}] não localizado.")
            .Executar();

        if (!validacao.DadosValidos)
        {
            // The pipeline's message fills the %mensagem placeholder of error template E000A.
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A",
                    new Dictionary<string, string> { ["%mensagem"] = validacao.Mensagem })
            };
            return false;
        }

        erroSistema = null;
        return true;
    }

    private Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext,
        ITransactionContext transactionContext, IObterDataHoraBD obterDataHoraBD,
        IGravarHistoricoEventoNFe gravarHistoricoEventoNFe)
    {
        // Validation already found this event, which is why the null-forgiving operator is used.
        var evento = _ObterEventoNotaFiscalEletronica((input.EventoId, dbContext))!;
        
        // History is written before the delete, while the event can still be read, and inside the
        // same transaction.
        gravarHistoricoEventoNFe.Executar(new GravarHistoricoEventoNFe.Input
        {
            EventoId = evento.Id,
            UsuarioOid = input.UsuarioOid,
            Historico = $"Excluído evento [{_ObterDescricaoEvento(evento.EventoOid, dbContext)}] não autorizado na SEFAZ.",
            Operacao = OperacaoEventoNFe.Exclusao
        }, dbContext, transactionContext, obterDataHoraBD);

        // ExecuteDelete runs directly against the database, bypassing the change tracker, so the
        // delete takes effect at once inside the open transaction.
        dbContext.EventosNotaFiscalEletronica
            .Where(p => p.Id == evento.Id)
            .ExecuteDelete();

        dbContext.DetalhesEventoNotaFiscalEletronica
            .Where(p => p.IdEventoNotaFiscalEletronica == evento.Id)
            .ExecuteDelete();

        return new Output
        {
            Excluiu = true
        };
    }

    /// <summary>
    /// Joins the trimmed Codigo and Nome of the category whose Oid equals the event type's numeric
    /// value. For example, "A1  " and "Teste " give "A1 - Teste". An unknown type yields an empty
    /// string.
    /// </summary>
    private static string _ObterDescricaoEvento(TipoEventoNotaFiscalEletronica eventoOid, EnterpriseDBContext dbContext)
    {
        var evento = dbContext.Categorias
            .Where(p => p.Oid == (int)eventoOid)
            .Select(p => new { Codigo = p.Codigo.TrimEnd(), Nome = p.Nome.TrimEnd() })
            .FirstOrDefault();
            
        return evento is not null ? $"{evento.Codigo} - {evento.Nome}" : string.Empty;
    }

    /// <summary>
    /// Uses the event Id and the context as one tuple key and reads the event without tracking,
    /// giving null when no row matches.
    /// </summary>
    private readonly Func<(int EventoId, EnterpriseDBContext dbContext), EventoNotaFiscalEletronica?>
        _ObterEventoNotaFiscalEletronica = new MemoizeOneArgument<(int EventoId, EnterpriseDBContext dbContext),
            EventoNotaFiscalEletronica?>(static p =>
        {
            var (eventoId, dbContext) = p;
            return dbContext.EventosNotaFiscalEletronica.AsNoTracking().FirstOrDefault(p => p.Id == eventoId);
        }).Memoize();
}
