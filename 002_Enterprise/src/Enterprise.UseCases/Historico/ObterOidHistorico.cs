/*
 * Returns the history oid for a TPO and a caller-chosen integration type, without loading any
 * history text. It reads the TPO integration value through a Memoize-wrapped delegate, parses it
 * as an int and falls back to 7. Success or exception is reported through ResultadoOperacao<int>.
 */
using Enterprise.DB;
using Enterprise.Utils;

namespace Enterprise.UseCases.Historico;

public class ObterOidHistorico
{
    private Func<int, CodigosTpoIntegracao, EnterpriseDBContext, int> _ObterOidHistoricoTesouraria =
        new Memoize<int, CodigosTpoIntegracao, EnterpriseDBContext, int>
            ((oidTpo, tipo, dbContext) =>
            {
                var TIPO_INTEGRACAO_HISTORICO_75 = 7;

                var uc = new TPO.ObterValorIntegracaoTpO();
                var input = new TPO.ObterValorIntegracaoTpOInput()
                {
                    TpoOid = oidTpo,
                    OidTpoIntegracao = (int)tipo
                };

                var tipoIntegracao = (uc.Executar(input, dbContext, true)).Resultado?.Valor;

                int oidHistorico = TIPO_INTEGRACAO_HISTORICO_75;
                // When the integration value is blank or not an integer, the result stays 7.
                if (!string.IsNullOrWhiteSpace(tipoIntegracao) && int.TryParse(tipoIntegracao, out int t))
                {
                    oidHistorico = t;
                }

                return oidHistorico;
            });

    public ResultadoOperacao<int> Executar(ObterOidHistoricoInput dados)
    {
        try
        {
            // The integration type comes from the input here, whereas ObterHistoricoTesouraria
            // always asks for HISTORICO_TESOURARIA.
            var oidHistorico = this._ObterOidHistoricoTesouraria(dados.TpoOid, dados.Tipo, dados.DbContext);
            return new ResultadoOperacao<int>
            {
                Resultado = oidHistorico,
                Status = StatusOperacao.SUCESSO
            };
        }
        catch (Exception ex)
        {
            // On an exception the result is built by ObterResultadoOperacaoParaExcecao.
            var resultado = Utils.ObterResultadoOperacaoParaExcecao<int>.Obter(ex);
            return resultado;
        }
    }
}
