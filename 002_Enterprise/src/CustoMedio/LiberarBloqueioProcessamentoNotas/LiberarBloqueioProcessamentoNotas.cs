/*
 * Releases invoice processing that is blocked for the online average cost routine. It first
 * validates the user id. Then, inside one transaction, it sets the most recent reprocessing
 * control row to situation 3, stamped with the database time and the user's name, adds a history
 * row that copies it, and records a release entry with the caller's password code. The clock, user
 * lookup, release writer and transaction are all passed in by the caller, so the class keeps no
 * state of its own.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.ControleLiberacao;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.UseCases.Usuario;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CustoMedio;

/// <summary>
/// Caso de uso para liberar o processamento de notas fiscais que estão bloqueadas esperando liberação.
/// </summary>
public class LiberarBloqueioProcessamentoNotas : ILiberarBloqueioProcessamentoNotas
{
    /// <summary>
    /// Caso de uso para liberar o processamento de notas fiscais que estão bloqueadas esperando liberação.
    /// </summary>
    /// <param name="input">Usuário e código de senha da liberação</param>
    /// <param name="dbContext">EnterpriseDBContext</param>
    /// <returns>ResultadoOperacao<Output></returns>
    public ResultadoOperacao<Output> Executar(
        Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IObterDataHoraBD obterDataHoraBD,
        IObterDadosUsuario obterDadosUsuario,
        IGravarAtualizarLiberacao gravarAtualizarLiberacao)
    {
        try
        {
            // Validation runs before BeginTransaction, so input that fails it returns without
            // opening a transaction.
            if (
                !_ExecutarValidacoes(
                    input,
                    out ErroSistema? erroSistema
                )
            )
            {
                return ResultadoOperacao<Output>.Falha(erroSistema!);
            }

            // The transaction covers both the control row changes and the release entry written by
            // _GravarLiberacao, and Commit is reached only if _ContinuarAposValidacoes returns
            // without throwing.
            transactionContext.BeginTransaction(dbContext);

            var resultado = ResultadoOperacao<Output>.Sucesso(
                _ContinuarAposValidacoes(
                    input,
                    dbContext,
                    transactionContext,
                    obterDataHoraBD,
                    obterDadosUsuario,
                    gravarAtualizarLiberacao
                )
            );

            transactionContext.Commit();

            return resultado;

        }
        catch (Exception e)
        {
            // Any exception from the validation or data-access steps is turned into a failed
            // ResultadoOperacao here instead of propagating.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
        }
    }

    /// <summary>
    /// Efetua validações antes de concluir a execução do caso de uso.
    /// </summary>
    /// <param name="input">Input</param>
    /// <param name="erroSistema">ErroSistema?</param>
    /// <returns>(True) se todas as validações forem satisfeitas, caso contrário (false).</returns> 
    private static bool _ExecutarValidacoes(
        Input input,
        out ErroSistema? erroSistema
    )
    {
        // The pipeline requires non-null input and a UsuarioOid equal to 1 or greater than 7; for
        // example, 5 fails with the message "ID [5] do usuário é inválido.", while 1 and 8 pass.
        // The resulting message is wrapped into error E000A below.
        ResultadoValidacao<Input> resultadoValidacao =
            new PipelineValidacoes<Input>(input)
                .Adicionar(
                    p => p != null,
                    "Dados de entrada inválidos."
                )
                .Adicionar(
                    p => p.UsuarioOid > 7 || p.UsuarioOid == 1,
                    p => $"ID [{p.UsuarioOid}] do usuário é inválido."
                )
                .Executar();

        if (!resultadoValidacao.DadosValidos)
        {
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar(
                    "E000A",
                    new Dictionary<string, string>
                    {
                        ["%mensagem"] = resultadoValidacao.Mensagem
                    }
                )
            };
            return false;
        }

        // An out parameter must be assigned on every path, and null here means the input passed
        // validation.
        erroSistema = null;
        return true;
    }

  /// <summary>
    /// Continua a execução do caso de uso após as validações serem satisfeitas.
    /// </summary>
    /// <param name="input">Input</param>
    /// <param name="dbContext">EnterpriseDBContext</param>
    /// <returns>Output.</returns>
    private static Output _ContinuarAposValidacoes(
        Input input,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IObterDataHoraBD obterDataHoraBD,
        IObterDadosUsuario obterDadosUsuario,
        IGravarAtualizarLiberacao gravarAtualizarLiberacao
        )
    {
        var dataAgora = obterDataHoraBD.Executar(dbContext);
        // RBang unwraps the user lookup result, and the user's Nome is written into the control
        // row's message.
        var usuario = obterDadosUsuario.Executar(input.UsuarioOid, dbContext).RBang();

        // Only the row with the latest DataSituacao is changed; it is loaded through dbContext, so
        // the property changes below are persisted by the later SaveChanges.
        var controleReprocessamento = dbContext.ControleReprocessamentosCMOnline.OrderByDescending(p => p.DataSituacao).FirstOrDefault();

        controleReprocessamento.Situacao = 3;
        controleReprocessamento.DataSituacao = dataAgora;
        controleReprocessamento.MensagemErro = $"Liberação processamento notas - Usuário: {input.UsuarioOid} {usuario.Nome}";

        // The history row is built after the fields are set, so it copies the new Situacao 3, date
        // and message, and it links back to the control row through its Id.
        var controleReprocessamentoHistorico = new ControleReprocessamentoCMOnlineHistorico()
        {
            IdControleReprocessamentoCMOnline = controleReprocessamento.Id,
            Situacao = controleReprocessamento.Situacao,
            DataSituacao = controleReprocessamento.DataSituacao,
            MensagemErro = controleReprocessamento.MensagemErro
        };

        dbContext.ControleReprocessamentosCMOnlineHistorico.Add(controleReprocessamentoHistorico);
        // One SaveChanges writes both the updated control row and the new history row before the
        // release entry is recorded.
        dbContext.SaveChanges();

        _GravarLiberacao(input.CodigoSenhaLiberacao, dbContext, transactionContext, obterDataHoraBD, gravarAtualizarLiberacao);

        // Liberou is true whenever execution gets here, because failures leave this method as
        // exceptions that Executar converts.
        return new Output { Liberou = true };
    }

    private static void _GravarLiberacao(
        string codigoSenhaLiberacao,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext,
        IObterDataHoraBD obterDataHoraBD,
        IGravarAtualizarLiberacao gravarAtualizarLiberacao)
    {
        // NumeroPedido and ItemOid are fixed at 7, so CodigoSenhaLiberacao is the only value taken
        // from the caller, and the same dbContext and transactionContext are handed on to the
        // release writer.
        var liberacaoInput = new GravarAtualizarLiberacao.Input
        {
            NumeroPedido = 7,
            ItemOid = 7,
            TipoLiberacao = TipoLiberacao.LiberaBloqueioCustoMedioOnlineProcessamentoNotas,
            CodigoSenhaLiberacao = codigoSenhaLiberacao,
            SempreIncluir = true
        };
        gravarAtualizarLiberacao.Executar(
            input: liberacaoInput,
            dbContext: dbContext,
            transactionContext: transactionContext,
            obterDataHoraBD: obterDataHoraBD
        );
    }

    public record Input
    {
        public int UsuarioOid { get; set; }
        public string CodigoSenhaLiberacao { get; set; }
    }

    public record Output
    {
        public bool Liberou { get; set; }
    }
}
