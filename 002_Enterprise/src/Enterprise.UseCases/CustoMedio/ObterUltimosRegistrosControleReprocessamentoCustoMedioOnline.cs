/*
 * Reads the most recent average-cost reprocessing control records and reports whether the newest
 * one is still running. Executar first validates the input through a validation pipeline and only
 * then queries the context. The query sorts rows by DataSituacao, newest first, keeps up to
 * QuantidadeMaximaRegistros of them and maps each one to an output record with a fixed status
 * description. Validation failures come back as an E000A failure result, and exceptions are passed
 * to ObterResultadoOperacaoParaExcecao instead of propagating.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CustoMedio
{
    public class ObterUltimosRegistrosControleReprocessamentoCustoMedioOnline : IObterUltimosRegistrosControleReprocessamentoCustoMedioOnline
    {
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                // Validation runs first, so an invalid input never reaches the database query.
                if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        #region Métodos privados
        private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            ResultadoValidacao<Input> validacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => p.QuantidadeMaximaRegistros > 0, p => "Campo \"QuantidadeMaximaRegistros\" deve ser maior que zero.")
                .Executar();

            if (!validacao.DadosValidos)
            {
                // The pipeline's message is inserted into the E000A text through the %mensagem
                // placeholder.
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { ["%mensagem"] = validacao.Mensagem })
                };
                return false;
            }

            erroSistema = null;
            return true;
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // Sorting before Take keeps the newest rows, and it puts the most recent record at
            // index 0, which ApiEmProcessamento depends on. For example, a limit of 3 over five
            // rows returns the three latest.
            List<OutputControleReprocessamento> controleReprocessamento = dbContext.ControleReprocessamentosCMOnline
                .OrderByDescending(p => p.DataSituacao)
                .Select(p => new OutputControleReprocessamento
                {
                    Id = p.Id,
                    DataEncerramento = p.DataEncerramento,
                    Situacao = (SituacaoReprocessamentoCustoMedio)p.Situacao,
                    SituacaoDescricao = p.Situacao == (int)SituacaoReprocessamentoCustoMedio.INICIADO ? "Iniciado"
                                      : p.Situacao == (int)SituacaoReprocessamentoCustoMedio.CONCLUIDO_COM_SUCESSO ? "Finalizado com sucesso"
                                      : p.Situacao == (int)SituacaoReprocessamentoCustoMedio.CONCLUIDO_COM_ERRO ? "Finalizado com erro"
                                      : p.Situacao == (int)SituacaoReprocessamentoCustoMedio.LIBERADO_BLOQUEIO_NOTAS ? "Liberado bloqueio notas"
                                      : string.Empty,
                    DataSituacao = p.DataSituacao,
                    Mensagem = p.MensagemErro
                })
                .Take(input.QuantidadeMaximaRegistros)
                .ToList();

            return new Output
            {
                ApiEmProcessamento = controleReprocessamento.Count > 0
                                     && _VerificarApiEmProcessamento(controleReprocessamento[0].Situacao),
                Itens = controleReprocessamento
            };
        }

        private static bool _VerificarApiEmProcessamento(SituacaoReprocessamentoCustoMedio situacao)
        {
            // Only INICIADO counts as in progress. Both completion statuses and
            // LIBERADO_BLOQUEIO_NOTAS return false.
            if (situacao == SituacaoReprocessamentoCustoMedio.INICIADO)
            {
                return true;
            }

            return false;
        }
        #endregion

        #region Subtipos
        public record Input
        {
            /// <summary>
            /// Must be greater than zero, or validation fails. It caps how many rows are returned.
            /// </summary>
            public int QuantidadeMaximaRegistros { get; set; }
        }

        public record Output
        {
            /// <summary>
            /// True only when the most recent record by DataSituacao is INICIADO.
            /// </summary>
            public bool ApiEmProcessamento { get; set; }
            public List<OutputControleReprocessamento> Itens { get; set; }
        }

        public record OutputControleReprocessamento
        {
            public int Id { get; set; }
            public DateTime DataEncerramento { get; set; }
            public SituacaoReprocessamentoCustoMedio Situacao { get; set; }
            public string SituacaoDescricao { get; set; }
            public DateTime DataSituacao { get; set; }
            /// <summary>
            /// Filled from the row's MensagemErro column.
            /// </summary>
            public string Mensagem { get; set; }
        }
        #endregion
    }
}
