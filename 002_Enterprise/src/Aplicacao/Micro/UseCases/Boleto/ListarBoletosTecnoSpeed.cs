/*
 * Returns boletos of the TecnoSpeed integration filtered by a date range. Executar validates the
 * filters first and only then hands them to _ContinuarAposValidacoes, which builds
 * ListarBoletosTecnoSpeedOutPut. A validation failure becomes error E000A carrying the validation
 * message, and any exception becomes the generic error result from
 * ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Web;

namespace Enterprise.UseCases.Boleto
{
    public partial class ListarBoletosTecnoSpeed
    {
        public ResultadoOperacao<ListarBoletosTecnoSpeedOutPut> Executar(ListarBoletosTecnoSpeedInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                var validacoes = _ExecutarValidacoes(filtros, dbContext);

                // The query step runs only when every validation rule has passed.
                if (validacoes.DadosValidos)
                {
                    return _ContinuarAposValidacoes(filtros, dbContext);
                }
                else
                {
                    // The E000A message template has its %mensagem placeholder replaced with the
                    // text of the failed rule, and Resultado stays null.
                    return new ResultadoOperacao<ListarBoletosTecnoSpeedOutPut>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                            {
                                { "%mensagem", validacoes.Mensagem }
                            })
                        }
                    };
                }
            }
            catch (Exception ex)
            {
                return Utils.ObterResultadoOperacaoParaExcecao<ListarBoletosTecnoSpeedOutPut>.Obter(ex);
            }
        }

        /// <summary>
        /// Holds one rule, that DataFinal must be on or after DataInicial. Equal dates pass, and a
        /// range from the 10th back to the 5th fails. dbContext is not used by the rule.
        /// </summary>
        public ResultadoValidacao<string> _ExecutarValidacoes(ListarBoletosTecnoSpeedInput filtros, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<string>()
                .Adicionar(_ => filtros.DataFinal >= filtros.DataInicial, "Data final deve ser maior ou igual a inicial")
                .Executar();
        }
    }

    /// <summary>
    /// Wraps the listed rows in a single Boletos list.
    /// </summary>
    public record ListarBoletosTecnoSpeedOutPut
    {
        public List<BoletosTecnoSpeedOutPut> Boletos { get; set; }
    }

    /// <summary>
    /// One listed boleto with its integration id, its status and the date of that status, its value
    /// and its customer. Vencimento is the only nullable date.
    /// </summary>
    public record BoletosTecnoSpeedOutPut
    {
        public int Id { get; set; }
        public int OidAcompanhamentoBoleto { get; set; }
        public string IdIntegracao { get; set; }
        public DateTime Data { get; set; }
        public string Status { get; set; }
        public DateTime DataStatus { get; set; }
        public decimal ValorBoleto { get; set; }
        public string JSON { get; set; }
        public string Observacao { get; set; }
        public string CodigoBanco { get; set; }
        public string CodigoContaAreceber { get; set; }
        public DateTime? Vencimento { get; set; }
        public string Cliente { get; set; }
    }
}
