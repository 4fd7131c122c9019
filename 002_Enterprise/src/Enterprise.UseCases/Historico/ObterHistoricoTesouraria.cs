/*
 * Builds the treasury history text for a TPO and fills its {name} placeholders from the caller's
 * properties. Executar first gets a history oid from the TPO integration value
 * HISTORICO_TESOURARIA through a Memoize-wrapped delegate, falling back to 7. A second
 * Memoize-wrapped delegate loads that oid's text from Historicos. Each placeholder is then
 * replaced with the matching PropriedadeHistorico value. Any exception becomes a result built by
 * ObterResultadoOperacaoParaExcecao.
 */
using System.Text.RegularExpressions;
using Enterprise.DB;
using Enterprise.Utils;

namespace Enterprise.UseCases.Historico;

public class ObterHistoricoTesouraria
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
                // A blank or non-numeric integration value keeps the default, so "12" gives 12
                // while "abc" or null gives 7.
                if (!string.IsNullOrWhiteSpace(tipoIntegracao) && int.TryParse(tipoIntegracao, out int t))
                {
                    oidHistorico = t;
                }

                return oidHistorico;
            });

    private Func<int, EnterpriseDBContext, string> _ObterHistoricoTesouraria =
        new Memoize<int, EnterpriseDBContext, string>
            ((oidHistorico, dbContext) =>
            {
                string historico = string.Empty;

                // Oids of 7 or less yield an empty text, so the fallback oid never reaches the
                // database.
                if (oidHistorico > 7)
                {
                    // Take(1) before SingleOrDefault returns the first matching text or null, and
                    // null is mapped to an empty string.
                    historico = dbContext.Historicos.Where(x => x.Oid == oidHistorico)
                                                    .Select(x => x.Texto)
                                                    .Take(1)
                                                    .SingleOrDefault() ?? string.Empty;
                }

                return historico;
            });

    public ResultadoOperacao<ObterHistoricoTesourariaOutput> Executar(ObterHistoricoTesourariaInput dados)
    {
        try
        {
            var oidHistorico = _ObterOidHistoricoTesouraria(dados.TpoOid, CodigosTpoIntegracao.HISTORICO_TESOURARIA, dados.DbContext);
            string historico = _ObterHistoricoTesouraria(oidHistorico, dados.DbContext);

            // A null Propriedades or blank text skips substitution and returns the stored text
            // unchanged.
            if(!string.IsNullOrWhiteSpace(historico) && dados.Propriedades != null)
            {
                // The lazy group captures the name without its braces, so "Pago {VALOR} em {DATA}"
                // yields VALOR and DATA.
                var matches = Regex.Matches(historico, @"\{(.*?)\}");
                if(matches?.Count > 0)
                {
                    foreach(Match match in matches)
                    {
                        string campo = match.Groups[1].Value;
                        string valor = dados.Propriedades.Obter(campo);
                        // A property with no non-blank value leaves its placeholder in the output
                        // as written.
                        if(!string.IsNullOrWhiteSpace(valor))
                        {
                            // Replace swaps every occurrence of the token at once, so a repeated
                            // placeholder is fully handled on its first match.
                            historico = historico.Replace("{" + campo + "}", valor);
                        }
                    }
                }
            }

            var resultado = new ObterHistoricoTesourariaOutput()
            {
                HistoricoOid = oidHistorico,
                Historico = historico
            };

            return new ResultadoOperacao<ObterHistoricoTesourariaOutput>
            {
                Resultado = resultado,
                Status = StatusOperacao.SUCESSO
            };
        }
        catch (Exception ex)
        {
            var resultado = Utils.ObterResultadoOperacaoParaExcecao<ObterHistoricoTesourariaOutput>.Obter(ex);
            return resultado;
        }
    }
}
