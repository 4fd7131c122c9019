/*
 * Generates tax data for an incoming invoice. It receives ISalvarDadosNotaTributos as a parameter
 * and reports only a bool.
 */
using Enterprise.DB;

namespace Enterprise.UseCases.Tributacao;

public interface IGerarDadosTributosNotaFiscalEntrada
{
    ResultadoOperacao<bool> Executar(
        GerarDadosTributosNotaFiscalEntradaInput input,
        EnterpriseDBContext dbContext,
        ISalvarDadosNotaTributos salvarDadosNotaTributos);
}
