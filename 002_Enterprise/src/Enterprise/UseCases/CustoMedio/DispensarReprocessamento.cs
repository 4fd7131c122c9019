/*
 * Validates a request to waive reprocessing of the average cost for a set of invoices, then runs
 * the continuation step inside a transaction. Validation runs before BeginTransaction, so invalid
 * input returns a failure without opening a transaction. On success the continuation's Output is
 * committed and returned. Any exception rolls the transaction back and is turned into a failed
 * ResultadoOperacao.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CustoMedio
{
    public partial class DispensarReprocessamento : IDispensarReprocessamento
    {
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, ITransactionContext transactionContext, IObterDataHoraBD obterDataHoraBD)
        {
            try
            {
                // Validation failure returns immediately with the "E000A" error built by
                // _ExecutarValidacoes.
                if (!_ExecutarValidacoes(input, out var erroSistema))
                    return ResultadoOperacao<Output>.Falha(erroSistema);

                transactionContext.BeginTransaction(dbContext);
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

        /// <summary>
        /// Rules are added in order to the pipeline; the first is the null check. For example,
        /// UsuarioOid 1 or 8 passes, but 5 fails. A single invoice with NumeroOrdem 7, or with
        /// TipoNotaFiscal "e" (the comparison is case-sensitive), makes the whole input invalid.
        /// </summary>
        private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar
                (
                    p => p is not null, "Dados de entrada inválidos.")
                .Adicionar
                (
                    p => p.NotasFiscais?.Count > 0, "Não foram informadas as notas fiscais para dispensar o reprocessamento do custo médio."
                ).Adicionar
                (
                    p => p.NotasFiscais.All(q => q.NumeroOrdem > 7), p => $"Campo \"{nameof(InputItem.NumeroOrdem)}\" deve ser maior que {7}."
                ).Adicionar
                (
                    p => p.NotasFiscais.All(q => q.TipoNotaFiscal is "E" or "S"), p => "Campo \"TipoNotaFiscal\" deve ser \"E\" ou \"S\"."
                ).Adicionar
                (
                    p => p.NotasFiscais.All(q => Enum.IsDefined(q.Situacao)), p => "Campo \"Situacao\" com valor inválido."
                ).Adicionar
                (
                    p => !string.IsNullOrWhiteSpace(p.Historico), p => "Campo \"Historico\" é obrigatório."
                ).Adicionar
                (
                    p => p.UsuarioOid > 7 || p.UsuarioOid == 1, p => $"ID [{p.UsuarioOid}] do usuário é inválido."
                ).Executar();

            // The pipeline's message fills the %mensagem placeholder of the "E000A" template.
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

        public record Input
        {
            public List<InputItem> NotasFiscais { get; set; }
            public string Historico { get; set; }
            public int UsuarioOid { get; set; }
        }

        public record InputItem
        {
            public int NumeroOrdem { get; set; }
            public string TipoNotaFiscal { get; set; }
            public SituacaoRejeicaoCustoOnline Situacao { get; set; }
            public CodigoMotivoRejeicaoCustoMedio CodigoMotivo { get; set; }
        }

        public record Output
        {
            public bool Dispensou { get; set; }
        }
    }

}
