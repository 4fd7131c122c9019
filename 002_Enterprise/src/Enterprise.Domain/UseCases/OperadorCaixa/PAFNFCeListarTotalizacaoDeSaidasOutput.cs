/*
 * Result payload: a list with one total per customer CGC.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.OperadorCaixa
{
    public record PAFNFCeListarTotalizacaoDeSaidasOutput {

        public List<TotalizacaoSaidasOutput> TotalSaidas { get; set; }
    }
}
