/*
 * Lists the entry-note items of one order whose ICMS value is negative and that carry an online
 * cost rejection of type "E", in the given situation, with the negative-ICMS reason code.
 * Rejections are joined to entry-note items on order number and item, then each match is projected
 * to item, product code and long product description.
 */
using Enterprise.Models;
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Collections.Generic;
namespace Enterprise.UseCases.CustoMedio
{
    public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
    {
        /// <summary>
        /// Queries through the caller's context and returns an empty list when nothing matches.
        /// </summary>
        public List<OutputInconsistenciaItem> _AvaliarEntradaValorIcmsNegativo(int numeroOrdem, SituacaoRejeicaoCustoOnline situacao, EnterpriseDBContext dbContext)
        {
            // The join reads NumeroOrdem.Value so that its key lines up with the item's key. Items
            // whose ICMS value is null fail the less-than-zero test. Distinct merges repeated
            // projected rows, such as several rejections on one item.
            return dbContext.RejeicoesCustoOnline
                            .Join(dbContext.ItensNotasFiscaisEntradas, a => new { NumeroOrdem = a.NumeroOrdem.Value, a.Item }, b => new { b.NumeroOrdem, b.Item }, (a, b) => new { a, b })
                            .Where(p => p.a.Tipo == "E" && p.a.NumeroOrdem == numeroOrdem && (int?)p.a.Situacao == (int?)situacao && p.a.CodigoMotivo == (int)CodigoMotivoRejeicaoCustoMedio.EntradaValorIcmsNegativo)
                            .Where(p => p.b.Complemento.ValorICMS < (decimal?)0)
                            .Select(p => new OutputInconsistenciaItem()
                            {
                                Item = p.b.Item,
                                CodigoProduto = p.b.CodigoProduto,
                                Descricao = p.b.Produto.Complemento.DescricaoLonga
                            })
                            .Distinct()
                            .ToList();
        }
    }
}
