using System.Linq;
using Enterprise.DB;
using Enterprise.Models;

namespace Enterprise.UseCases.MonitorImpressaoDanfe
{
    public partial class CorrigirNDupDanfeRepetido
    {
        // Para cada duplicata da nota cujo NDupDanfe traz o número da duplicata repetido, grava no
        // NDupDanfe apenas o trecho a partir da segunda ocorrência.
        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            var duplicatas = dbContext.DadosCobrancaNFE
                .Where(d => d.NumeroOrdem == input.NumOrd)
                .ToList();

            int corrigidas = 0;
            foreach (DadosCobrancaNFE duplicata in duplicatas)
            {
                string trecho = _ObterTrechoAPartirDaSegundaOcorrencia(_ChaveDaDuplicata(duplicata.NDup), duplicata.NDupDanfe);
                if (trecho == null)
                {
                    continue;
                }

                duplicata.NDupDanfe = trecho;
                corrigidas++;
            }

            if (corrigidas > 0)
            {
                dbContext.SaveChanges();
            }

            return new Output { Corrigidas = corrigidas };
        }
    }
}
