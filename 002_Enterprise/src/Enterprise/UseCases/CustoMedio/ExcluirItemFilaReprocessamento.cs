/*
 * Deletes one entry from the average-cost recalculation log (LogsRecalculosCustoMedioOnline) by
 * Id. It validates that the input is present and that a row with that Id exists, then removes the
 * row and saves. Both steps look the row up through the same memoized function with the same (Id,
 * dbContext) key. No transaction is opened here, and any exception becomes a failed result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CustoMedio
{
    public class ExcluirItemFilaReprocessamento : IExcluirItemFilaReprocessamento
    {
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                if (!_ExecutarValidacoes(input, dbContext, out var erroSistema))
                    return ResultadoOperacao<Output>.Falha(erroSistema);

                // Validation and deletion both call _ObterItemParaExcluir with (input.Id,
                // dbContext), so they share one lookup key.
                var retorno = ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
                return retorno;
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        private bool _ExecutarValidacoes(Input input, EnterpriseDBContext dbContext, out ErroSistema erroSistema)
        {
            // The second rule fails when no log row has the given Id. The error message is built
            // from input.Id when the pipeline is created.
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar
                (
                    p => p is not null, "Dados de entrada inválidos."
                ).Adicionar
                (
                    p => _ObterItemParaExcluir((p.Id, dbContext)) is not null, $"Item com ID [{input.Id}] não localizado."
                ).Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { ["%mensagem"] = resultadoValidacao.Mensagem })
                };
                return false;
            }

            erroSistema = null;
            return true;
        }

        private Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            dbContext.LogsRecalculosCustoMedioOnline.Remove(_ObterItemParaExcluir((input.Id, dbContext)));
            // Excluido is true only when SaveChanges reports more than zero affected rows.
            return new Output { Excluido = dbContext.SaveChanges() > 0 };
        }

        /// <summary>
        /// This is an instance field, so each ExcluirItemFilaReprocessamento object has its own
        /// MemoizeOneArgument wrapper. The key includes the context as well as the Id.
        /// </summary>
        private readonly Func<(int Id, EnterpriseDBContext dbContext), LogRecalculoCustoMedioOnline> _ObterItemParaExcluir =
            new MemoizeOneArgument<(int Id, EnterpriseDBContext dbContext), LogRecalculoCustoMedioOnline>
            (
                ((int Id, EnterpriseDBContext dbContext) input) =>
                {
                    var (id, dbContext) = input;
                    return dbContext.LogsRecalculosCustoMedioOnline.FirstOrDefault(p => p.Id == id);
                }
            ).Memoize();

        public record Input
        {
            public int Id { get; set; }
        }

        public record Output
        {
            public bool Excluido { get; set; }
        }
    }
}
