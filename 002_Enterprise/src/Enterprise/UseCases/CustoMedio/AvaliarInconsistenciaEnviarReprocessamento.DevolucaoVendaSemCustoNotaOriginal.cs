/*
 * Lists the items of one entry record that were rejected as a sale return lacking cost on the
 * original invoice, when the linked outbound item has no positive average cost.
 */
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Enterprise.UseCases.CustoMedio
{
    public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
	{
		public List<OutputInconsistenciaItem> _AvaliarDevolucaoVendaSemCustoNotaOriginal(int numeroOrdem, SituacaoRejeicaoCustoOnline situacao, EnterpriseDBContext dbContext)
		{
			List<OutputInconsistenciaItem> items;
			// Joins each "E" rejection to its entry item by order and item, then follows that
			// item's return order and item to the outbound item. A null or zero ValorCustoMedio
			// both qualify. Distinct drops repeats when several rejections hit the same item.
			items = (from p in dbContext.RejeicoesCustoOnline
					 join m in dbContext.ItensNotasFiscaisEntradas on new { NumeroOrdem = p.NumeroOrdem.Value, Item = p.Item } equals new { NumeroOrdem = m.NumeroOrdem, Item = m.Item }
					 join l in dbContext.ItensNotasFiscaisSaidas on new { NumeroOrdem = m.NumeroOrdemDevolucao, Item = m.ItemDevolucao } equals new { NumeroOrdem = l.NumeroOrdem, Item = l.Item }
					 where p.Tipo == "E" && p.NumeroOrdem == numeroOrdem && p.Situacao == situacao && p.CodigoMotivo == (int)CodigoMotivoRejeicaoCustoMedio.DevolucaoVendaSemCustoNotaOriginal && m.NumeroOrdemDevolucao > 7 && (l.ValorCustoMedio == null || l.ValorCustoMedio <= (decimal?)0)
                     select new OutputInconsistenciaItem
                     {
                         Item = m.Item,
                         CodigoProduto = m.CodigoProduto,
                         Descricao = m.Produto.Complemento.DescricaoLonga
                     }).Distinct().ToList();
			// Empty list when nothing matches.
			return items;
		}
    }
}
