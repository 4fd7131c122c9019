/*
 * Adapts the core ValidarExclusaoNotaFiscalEntrada use case for the Fox caller: it builds the
 * input from an order number, supplies an ObterPatrimoniosCadastradosNotaFiscal instance, and
 * copies the outcome into a ResultadoOperacaoFox. When the use case returns, its status and error
 * are copied, and the PermiteExclusao flag and message are attached only on success; exceptions
 * are converted by ResultadoOperacaoFox.ObterResultadoExcecao.
 */
using Enterprise.DB;
using Enterprise.UseCases.AtivoFixo;
using System.Text.Json.Serialization;
using Enterprise.DB.Utils;

namespace Enterprise.Fox.UseCases.AtivoFixo
{
    public class ValidarExclusaoNotaFiscalEntrada
    {
        public ResultadoOperacaoFox Executar(int numeroOrdem, bool testeUnitario)
        {
            var resultado = new ResultadoOperacaoFox();

            try
            {
                // testeUnitario is passed on to ObterDBContext.Obter; nothing else in this method
                // depends on it.
                using (var context = new ObterDBContext().Obter(testeUnitario))
                {
                    var caso = new Enterprise.UseCases.AtivoFixo.ValidarExclusaoNotaFiscalEntrada();

                    var input = new Enterprise.UseCases.AtivoFixo.ValidarExclusaoNotaFiscalEntrada.Input
                    {
                        NumeroOrdem = numeroOrdem
                    };

                    var buscarPatrimoniosCadastrados = new Enterprise.UseCases.AtivoFixo.ObterPatrimoniosCadastradosNotaFiscal();

                    var resultadoOperacao = caso.Executar(input, context, buscarPatrimoniosCadastrados);

                    resultado = new ResultadoOperacaoFox
                    {
                        Status = resultadoOperacao.Status,
                        Erro = resultadoOperacao.Erro,
                    };

                    // On any other status Resultado keeps its default from the new
                    // ResultadoOperacaoFox, so callers must check Status before reading it.
                    if (resultadoOperacao.Status == ResultadoOperacaoStatus.Sucesso)
                    {
                        resultado.Resultado = new Output
                        {
                            PermiteExclusao = resultadoOperacao.Resultado.PermiteExclusao,
                            Mensagem = resultadoOperacao.Resultado.Mensagem
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                resultado = ResultadoOperacaoFox.ObterResultadoExcecao(ex);
            }

            return resultado;
        }

        /// <summary>
        /// Private payload record; JsonPropertyName fixes the camelCase keys permiteExclusao and
        /// mensagem when serialized with System.Text.Json.
        /// </summary>
        private record Output
        {
            [JsonPropertyName("permiteExclusao")]
            public bool PermiteExclusao { get; set; }

            [JsonPropertyName("mensagem")]
            public string? Mensagem { get; set; }
        }
    }
}
