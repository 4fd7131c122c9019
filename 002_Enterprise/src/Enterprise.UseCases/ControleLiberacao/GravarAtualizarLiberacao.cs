/*
 * Validates the input, then inside one transaction either updates an existing ControleLiberacao
 * row or adds a new one, stamping it with the time obtained through the database context. Executar
 * runs _ExecutarValidacoes first and opens the transaction only after it passes.
 * _ContinuarAposValidacoes then looks up a match via _ObterControleLiberacao unless SempreIncluir
 * is set. Any exception becomes a failure result rather than propagating.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.ControleLiberacao;

public partial class GravarAtualizarLiberacao : IGravarAtualizarLiberacao
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDataHoraBD obterDataHoraBD)
    {
        try
        {
            // A validation failure returns before any transaction is opened, so nothing is
            // written.
            if (!_ExecutarValidacoes(input, out var erroSistema)) { return ResultadoOperacao<Output>.Falha(erroSistema); }

            transactionContext.BeginTransaction(dbContext);

            var output = _ContinuarAposValidacoes(input, dbContext, obterDataHoraBD);

            transactionContext.Commit();

            return ResultadoOperacao<Output>.Sucesso(output);
        }
        catch (Exception ex)
        {
            // Exceptions from the query, SaveChanges or Commit all end here as a failure result.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
    {
        // The type must exceed TipoLiberacao.Preenchido; for the control rule, ControleOid 5 fails
        // with any text, 9 with blank text fails, and 0 with blank text passes.
        var validacao = new PipelineValidacoes<Input>(input)
            .Adicionar(
                p => p is not null,
                mensagem: "Dados de entrada inválidos.")
            .Adicionar(
                p => p.TipoLiberacao > TipoLiberacao.Preenchido,
                mensagem: "Tipo de liberação inválido.")
            .Adicionar(
                p => p.ControleOid == 0 && string.IsNullOrWhiteSpace(p.Controle) || p.ControleOid > 7 && !string.IsNullOrWhiteSpace(p.Controle),
                mensagem: "Parâmetro de \"CONTROLE\" não foi informado corretamente.")
            .Executar();
        if (!validacao.DadosValidos)
        {
            // Error E000A embeds the failing rule's message through the %mensagem placeholder.
            erroSistema = new ErroSistema()
            {
                CodigoErro = "E000A",
                Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                {
                    ["%mensagem"] = validacao.Mensagem
                })
            };
            return false;
        }
        erroSistema = null;
        return true;
    }

    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
    {
        // Read once, so the whole update uses a single timestamp.
        var dataAgora = obterDataHoraBD.Executar(dbContext);

        Enterprise.Models.ControleLiberacao? _ControleLiberacao = null;
        // With SempreIncluir the lookup is skipped and a row is always added; otherwise a row is
        // added only when the lookup returns null.
        if (input.SempreIncluir || (_ControleLiberacao = _ObterControleLiberacao(input, dbContext)) is null)
        {
            // ItemOid uses the same Math.Max as the lookup, so rows inserted here are found later;
            // ItemOid 0 is stored as 7.
            _ControleLiberacao = new Enterprise.Models.ControleLiberacao()
            {
                NumeroPedido = input.NumeroPedido,
                ItemOid = Math.Max(input.ItemOid, 7),
                TipoLiberacao = (int)input.TipoLiberacao,
            };
            dbContext.ControleLiberacoes.Add(_ControleLiberacao);
        }

        // Applied to new and found rows alike; a null code overwrites an existing one.
        _ControleLiberacao.CodigoSenhaLiberacao = input.CodigoSenhaLiberacao;
        _ControleLiberacao.AtualizadoEm = dataAgora;
        // With ControleOid 0, an existing row keeps its previous control values.
        if (input.ControleOid > 7)
        {
            _ControleLiberacao.ControleOid = input.ControleOid;
            _ControleLiberacao.Controle = input.Controle;
        }
        // Runs inside the transaction opened by Executar, which commits afterwards.
        dbContext.SaveChanges();

        return new Output { Gravou = true };
    }

    private static Enterprise.Models.ControleLiberacao? _ObterControleLiberacao(Input input, EnterpriseDBContext dbContext)
    {
        // Matches order number, item clamped to at least 7, and type.
        var query = dbContext.ControleLiberacoes
            .Where(p => p.NumeroPedido == input.NumeroPedido)
            .Where(p => p.ItemOid == Math.Max(input.ItemOid, 7))
            .Where(p => p.TipoLiberacao == (int)input.TipoLiberacao);
        // Without this filter, a ControleOid of 0 matches rows with any control id.
        if (input.ControleOid > 7) { query = query.Where(p => p.ControleOid == input.ControleOid); }
        // A null result makes the caller insert a new row.
        var _ControleLiberacao = query.FirstOrDefault();
        return _ControleLiberacao;
    }
}
