/*
 * Chooses how OIDs are reserved from the text parameter GERAR_OID_METODO_REAPROVEITAMENTO for item
 * 1. Only "S", after upper-casing and trimming, selects REUTILIZACAO. An E0008 error or any other
 * value gives INCREMENTO, and exceptions become an error result.
 */
using Enterprise.UseCases.Parametro;
using Enterprise.Utils;
using System;

namespace Enterprise.UseCases.OidUseCases
{
    public class ObterMetodoParaReservaDeOids : IObterMetodoParaReservaDeOids
    {
        public ResultadoOperacao<IObterMetodoParaReservaDeOids.Output> Executar(DB.EnterpriseDBContext dbContext)
        {
            try
            {
                ResultadoOperacao<ObterParametroOutput> resultado = new ObterParametros().Executar(new ObterParametroInput()
                {
                    NomeInterno = "GERAR_OID_METODO_REAPROVEITAMENTO",
                    OidItem = 1
                },
                dbContext, true);

                // An error with code E0008 does not fail the call; it falls back to INCREMENTO.
                if (resultado.Status == StatusOperacao.ERRO && resultado.Erro.CodigoErro == "E0008")
                {
                    return ResultadoOperacao<IObterMetodoParaReservaDeOids.Output>.Sucesso(new()
                    {
                        Metodo = IObterMetodoParaReservaDeOids.Metodo.INCREMENTO
                    });
                }

                ObterParametroOutput metodoParametro = resultado.RBang();
                // Upper-casing comes before trimming, so " s " becomes "S" and selects
                // REUTILIZACAO; a null ValorTexto gives INCREMENTO.
                return ResultadoOperacao<IObterMetodoParaReservaDeOids.Output>.Sucesso(new()
                {
                    Metodo = metodoParametro.ValorTexto?.ToUpper()?.Trim() == "S" ? IObterMetodoParaReservaDeOids.Metodo.REUTILIZACAO : IObterMetodoParaReservaDeOids.Metodo.INCREMENTO
                });
            }
            catch (Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<IObterMetodoParaReservaDeOids.Output>.Obter(e);
            }
        }
    }
}
