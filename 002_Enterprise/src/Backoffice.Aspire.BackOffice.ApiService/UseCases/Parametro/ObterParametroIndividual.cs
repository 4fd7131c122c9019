/*
 * Fetches one parameter value for one item by calling ObterParametros, then copies its success
 * result into ObterParametroIndividualOutput. If that call returns a status other than SUCESSO,
 * its error is passed through unchanged. Any exception is turned into an error result and logged
 * with the requested internal name.
 */
using System;
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Logging;
using static Enterprise.Utils.Parametros.NucleoComercial;
using Enterprise.UseCases.Filial;

namespace Enterprise.UseCases.Parametro
{
    public class ObterParametroIndividual
    {
        public ResultadoOperacao<ObterParametroIndividualOutput> Executar(ObterParametroIndividualInput filtros, EnterpriseDBContext dbContext, bool usarCache = true)
        {
            try
            {
                // A null input becomes an empty one, so the field reads below and in the catch
                // block don't dereference null.
                filtros = filtros ?? new ObterParametroIndividualInput();
                // DesconsiderarValorPadrao is always set to true here, whatever the caller wants,
                // and usarCache is forwarded unchanged.
                ResultadoOperacao<ObterParametroOutput> resultado = new ObterParametros().Executar(new ObterParametroInput() { NomeInterno = filtros.NomeInterno, OidItem = filtros.OidItem, CodigoFilial = filtros.CodigoFilial, DesconsiderarValorPadrao = true }, dbContext, usarCache);

                // Only SUCESSO copies the four fields; any other status gives a null Resultado
                // carrying the inner error.
                if (resultado.Status == StatusOperacao.SUCESSO)
                    return new ResultadoOperacao<ObterParametroIndividualOutput>() { Status = StatusOperacao.SUCESSO, Resultado = new ObterParametroIndividualOutput() { ItemOid = resultado.Resultado.OidItem, AditivoOid = resultado.Resultado.OidAditivo, Valor = resultado.Resultado.Valor, NomeInterno = resultado.Resultado.NomeInterno } };
                else
                    return new ResultadoOperacao<ObterParametroIndividualOutput>() { Resultado = null, Status = StatusOperacao.ERRO, Erro = resultado.Erro };
            }
            catch (Exception e)
            {
                ResultadoOperacao<ObterParametroIndividualOutput> resultado = ObterResultadoOperacaoParaExcecao<ObterParametroIndividualOutput>.Obter(e);

                log.Error($"Erro ao obter parâmetro para nome interno {filtros.NomeInterno}: {resultado.Erro.Mensagem}");

                return resultado;
            }
        }

        /// <summary>
        /// Checks only that input is not null.
        /// </summary>
        public ResultadoValidacao<ObterParametroIndividualInput> _ExecutarValidacoes(ObterParametroIndividualInput input, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<ObterParametroIndividualInput>(input)
                .Adicionar(_ => input != null, "Input deve ser informado.")
                .Executar();
        }

        private Log log = new Log("ObterParametroIndividual");

    }

    public record ObterParametroIndividualInput
    {
        public string? NomeInterno { get; set; }

        public int OidItem { get; set; }

        public string? CodigoFilial { get; set; }
    }

    public record ObterParametroIndividualOutput
    {
        public int ItemOid { get; set; }

        public int AditivoOid { get; set; }

        public string? NomeInterno { get; set; }

        public string? Valor { get; set; }
    }
}
