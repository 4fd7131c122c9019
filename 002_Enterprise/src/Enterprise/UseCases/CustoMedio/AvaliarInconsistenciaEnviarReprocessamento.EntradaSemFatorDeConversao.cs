/*
 * Finds inbound invoice items behind type "E" cost rejections with the EntradaSemFatorConversao
 * reason, where the item's unit differs from its product's Unidade1 and no conversion factor is
 * set.
 */
using Enterprise.DB;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.CustoMedio
{
	public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
	{
		/// <summary>
		/// Filters by the given order number and rejection situation, and returns each matching
		/// item's number, product code and long description.
		/// </summary>
		public List<OutputInconsistenciaItem> _AvaliarEntradaSemFatorDeConversao(int numeroOrdem, SituacaoRejeicaoCustoOnline situacao, EnterpriseDBContext dbContext)
		{
			// Joins rejection to item on order number and item. A null or zero FatorConversao both
			// count as missing. Distinct collapses duplicate rows when several rejections match
			// one item.
			return dbContext.RejeicoesCustoOnline.Join(dbContext.ItensNotasFiscaisEntradas, a => new { NumeroOrdem = a.NumeroOrdem.Value, a.Item }, b => new { b.NumeroOrdem, b.Item }, (a, b) => new { RejeicaoCustoOnline = a, ItemNotaFiscalEntrada = b }).Where(p => p.RejeicaoCustoOnline.Tipo == "E").Where(p => p.RejeicaoCustoOnline.NumeroOrdem == numeroOrdem).Where(p => p.RejeicaoCustoOnline.Situacao == situacao).Where(p => p.RejeicaoCustoOnline.CodigoMotivo == (int)CodigoMotivoRejeicaoCustoMedio.EntradaSemFatorConversao).Where(p => p.ItemNotaFiscalEntrada.Unidade != p.ItemNotaFiscalEntrada.Produto.Unidade1).Where(p => p.ItemNotaFiscalEntrada.FatorConversao == null || p.ItemNotaFiscalEntrada.FatorConversao == 0).Select(p => new OutputInconsistenciaItem { Item = p.ItemNotaFiscalEntrada.Item, CodigoProduto = p.ItemNotaFiscalEntrada.CodigoProduto, Descricao = p.ItemNotaFiscalEntrada.Produto.Complemento.DescricaoLonga }).Distinct().ToList();
		}
	}
}
