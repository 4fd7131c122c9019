/*
 * When a fiscal note falls outside the accounting period, returns the distinct items of that note
 * that have cost-online rejections in the given situation. The period check runs first, and only
 * then is the rejection table queried, joined to entry-note items for type "E" and to exit-note
 * items for any other type.
 */
using Enterprise.DB;
using Enterprise.Models;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.CustoMedio
{
    public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
    {

        public List<OutputInconsistenciaItem> _AvaliarForaPeriodoContabil(int numeroOrdem, string tipoNotaFiscal, SituacaoRejeicaoCustoOnline situacao,
            EnterpriseDBContext dbContext, IValidarNotaDentroPeriodoContabil validarNotaDentroPeriodoContabil)
        {
            // Stays null when the note is inside the period, so callers get null rather than an
            // empty list.
            List<OutputInconsistenciaItem> retorno = null;

            var resultFora = validarNotaDentroPeriodoContabil.Executar(new ValidarNotaDentroPeriodoContabil.Input
            { TipoNotaFiscal = tipoNotaFiscal, NumeroOrdem = numeroOrdem }, dbContext).RBang();

            // Any tipoNotaFiscal other than "E" takes the exit-note branch, which filters
            // rejections on Tipo "S".
            if (!resultFora.DentroPeriodoContabil)
                if (tipoNotaFiscal == "E")
                {
                    // Rejections are matched to note items on order number plus item, using the
                    // value of the rejection's nullable NumeroOrdem.
                    retorno = (from a in dbContext.RejeicoesCustoOnline
                               join b in dbContext.ItensNotasFiscaisEntradas
                               on new { NumeroOrdem = a.NumeroOrdem.Value, a.Item } equals new { b.NumeroOrdem, b.Item }
                               where a.Tipo == "E" && a.NumeroOrdem == numeroOrdem && (int?)a.Situacao == (int?)situacao
                               select new OutputInconsistenciaItem()
                               {
                                   // Distinct merges rows from several rejections on one item when
                                   // item, product and description are equal.
                                   Item = b.Item,
                                   CodigoProduto = b.CodigoProduto,
                                   Descricao = b.Produto.Complemento.DescricaoLonga
                               }).Distinct().ToList();
                }
                else
                {
                    retorno = (from a in dbContext.RejeicoesCustoOnline
                               join b in dbContext.ItensNotasFiscaisSaidas
                               on new { NumeroOrdem = a.NumeroOrdem.Value, a.Item } equals new { b.NumeroOrdem, b.Item }
                               where a.Tipo == "S" && a.NumeroOrdem == numeroOrdem && (int?)a.Situacao == (int?)situacao
                               select new OutputInconsistenciaItem()
                               {
                                   Item = b.Item,
                                   CodigoProduto = b.CodigoProduto,
                                   Descricao = b.Produto.Complemento.DescricaoLonga
                               }).Distinct().ToList();
                }
            return retorno;
        }
    }
}
