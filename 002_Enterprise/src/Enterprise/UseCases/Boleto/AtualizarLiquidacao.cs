/*
 * Reprocesses a TecnoSpeed boleto liquidation whose control record is still PENDENTE. Executar
 * opens a transaction and runs the validation pipeline on the control record found by integration
 * id. On success, _reprocessarLiquidacao records a TENTAR_REPROCESSAR history row, deserializes
 * the stored JSON and hands it to the injected liquidator with token checking turned off.
 * Validation failures become an E000A error result, while exceptions roll back and are mapped to
 * an error result. ListarBoletosTecnoSpeedInput is a separate filter record with a date range,
 * status, client and receivable code.
 */
using Newtonsoft.Json;
using Enterprise.UseCases.Erros;
using Enterprise.Web;
using Enterprise.Validacoes;
using Enterprise.Utils;

namespace Enterprise.UseCases.Boleto
{
    public record ListarBoletosTecnoSpeedInput
    {
        public DateTime DataInicial { get; set; }
        public DateTime DataFinal { get; set; }
        public string Status { get; set; }
        public int? ClienteOid { get; set; }
        public string CodigoContaAreceber { get; set; }
    }

    public class ReprocessarLiquidacaoBoletosIntegracaoTecnoSpeedComErro
    {
        /// <summary>
        /// Commit runs for both the validation-error branch and the reprocessing branch, including
        /// when the liquidator reports ERRO, so only an exception undoes the history row.
        /// </summary>
        public ResultadoOperacao<bool> Executar(UsuarioLogado usuario, EnterpriseDBContext dbContext, string idIntegracaoBoleto, ILiquidarBoletoIntegracaoTecnoSpeed liquidarBoletoIntegracaoTecnoSpeed, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var validacao = _ExecutarValidacoes(idIntegracaoBoleto, dbContext);

                ResultadoOperacao<bool> resultado;
                if (validacao.DadosValidos)
                {
                    resultado = _reprocessarLiquidacao(usuario, idIntegracaoBoleto, dbContext, liquidarBoletoIntegracaoTecnoSpeed, transactionContext);
                }
                else
                {
                    resultado = new ResultadoOperacao<bool>
                    {
                        Resultado = false,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validacao.Mensagem } })
                        }
                    };
                }

                transactionContext.Commit();

                return resultado;
            }
            catch (Exception ex)
            {
                transactionContext.Rollback();

                return ObterResultadoOperacaoParaExcecao<bool>.Obter(ex);
            }
        }

        /// <summary>
        /// Rules are added in this order: the id is non-blank, the control record exists, its
        /// Status string equals the name of the PENDENTE member, its JSON deserializes as
        /// BoletoLiquidadoSimplificadoInput, and the JSON is non-blank. Each rule after the first
        /// looks the record up again with the same (id, context) pair.
        /// </summary>
        public ResultadoValidacao<string> _ExecutarValidacoes(string idIntegracaoBoleto, EnterpriseDBContext dbContext)
        {
            var pipe = new PipelineValidacoes<string>(idIntegracaoBoleto)

            .Adicionar(
                    input => !string.IsNullOrWhiteSpace(idIntegracaoBoleto),
                    input => "O idIntegracaoBoleto não pode ser nulo ou vazio.")

            .Adicionar(
                    input => ObterControleLiquidacaoBoletoTecnoSpeed((idIntegracaoBoleto, dbContext)) is not null,
                    input => $"ControleLiquidacaoBoletoTecnoSpeed não encontrado para idIntegracao [{idIntegracaoBoleto}].")

            .Adicionar(
                    input => ObterControleLiquidacaoBoletoTecnoSpeed((idIntegracaoBoleto, dbContext)).Status == nameof(StatusLiquidacaoBoletoTecnoSpeed.PENDENTE),
                    input => $"ControleLiquidacaoBoletoTecnoSpeed não está com status [{StatusLiquidacaoBoletoTecnoSpeed.PENDENTE}].")

            .Adicionar(
                    input => IsJsonDeserializable<BoletoLiquidadoSimplificadoInput>(ObterControleLiquidacaoBoletoTecnoSpeed((idIntegracaoBoleto, dbContext)).JSON),
                    input => $"ControleLiquidacaoBoletoTecnoSpeed não contém um JSON válido.")

            .Adicionar(
                    input => !string.IsNullOrWhiteSpace(ObterControleLiquidacaoBoletoTecnoSpeed((idIntegracaoBoleto, dbContext)).JSON),
                    input => $"ControleLiquidacaoBoletoTecnoSpeed não possui atributo JSON.");

            return pipe.Executar();
        }

        ResultadoOperacao<bool> _reprocessarLiquidacao(UsuarioLogado usuario,
                                                string idIntegracaoBoleto,
                                                EnterpriseDBContext dbContext,
                                                ILiquidarBoletoIntegracaoTecnoSpeed liquidarBoletoIntegracaoTecnoSpeed,
                                                ITransactionContext transactionContext)
        {
            var controle = ObterControleLiquidacaoBoletoTecnoSpeed((idIntegracaoBoleto, dbContext));

            // The history row stores the enum member name as text, and DataStatus comes from the
            // database clock.
            var controleLiquidacaoBoletoTecnoSpeedHistorico = new ControleLiquidacaoBoletoTecnoSpeedHistorico
            {
                IdControleLiquidacaoBoletoTecnoSpeed = controle.Id,
                Status = StatusLiquidacaoBoletoTecnoSpeed.TENTAR_REPROCESSAR.ToString(),
                DataStatus = new ObterDataHoraBD().Executar(dbContext),
                Observacao = "Tentativa de reprocessamento da liquidação do boleto"
            };

            dbContext.Add(controleLiquidacaoBoletoTecnoSpeedHistorico);
            // Saved before the liquidation call, so the attempt stays recorded when the liquidator
            // returns an error, but is rolled back if anything throws.
            dbContext.SaveChanges();

            var input = JsonConvert.DeserializeObject<BoletoLiquidadoSimplificadoInput>(controle.JSON);

            // An empty token is passed with ignorarToken set, and the caller's user is supplied as
            // usuarioLogado.
            var resultadoLiquidacao = liquidarBoletoIntegracaoTecnoSpeed.Executar(input, string.Empty, dbContext, transactionContext, ignorarToken: true, usuarioLogado: usuario);

            // An error result from the liquidator is returned unchanged, keeping its error
            // details.
            if(resultadoLiquidacao.Status == StatusOperacao.ERRO)
            {
                return resultadoLiquidacao;
            }

            // On success only Status and Resultado are copied; Erro stays unset.
            return new ResultadoOperacao<bool>
            {
                Status = StatusOperacao.SUCESSO, 
                Resultado = resultadoLiquidacao.Resultado
            };
        }

        /// <summary>
        /// Only JsonException and its Newtonsoft subclasses count as invalid JSON; any other
        /// exception reaches the catch in Executar and rolls the transaction back.
        /// </summary>
        bool IsJsonDeserializable<T>(string json)
        {
            try
            {
                JsonConvert.DeserializeObject<T>(json);
                return true;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        /// <summary>
        /// Looks the control record up by IdIntegracao; SingleOrDefault gives null when none exists
        /// and throws when several share the id.
        /// </summary>
        Func<(string, EnterpriseDBContext), ControleLiquidacaoBoletoTecnoSpeed> ObterControleLiquidacaoBoletoTecnoSpeed =
            new MemoizeOneArgument<(string, EnterpriseDBContext), ControleLiquidacaoBoletoTecnoSpeed>(
                (input) =>
                {
                    var controle = input.Item2.ControlesLiquidacoesBoletosTecnoSpeed
                        .Where(x => x.IdIntegracao == input.Item1)
                        .SingleOrDefault();
                    input.Item2.DisposeEntity(controle);
                    return controle;
                })
                .Memoize();
    }
}
