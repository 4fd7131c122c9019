/*
 * Lists the entry-invoice items behind one order's "E" rejections that carry the
 * negative-prior-balance reason and the given situation. Each rejection is joined to its
 * entry-invoice item by order number and item, then to the branch stock row by branch and product.
 * Only items with positive quantity whose stock balance is currently below zero are kept,
 * projected to item, product code and long description.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Services;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Concurrent;
using System.Data;
using System.Data.SqlClient;

namespace Enterprise.UseCases.CustoMedio
{
	public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
	{
		/// <summary>
		/// The caller supplies and owns the context; the query runs against it at once through
		/// ToList.
		/// </summary>
		public List<OutputInconsistenciaItem> _AvaliarEntradaNotaSaldoAnteriorNegativo(int numeroOrdem, SituacaoRejeicaoCustoOnline situacao, EnterpriseDBContext dbContext)
		{
			// Inner joins drop rejections lacking a matching invoice item or stock row. Distinct
			// collapses duplicate rows when several rejections point at the same item.
			List<OutputInconsistenciaItem> itens = dbContext.RejeicoesCustoOnline
				.Join(dbContext.ItensNotasFiscaisEntradas,
					a => new { NumeroOrdem = a.NumeroOrdem!.Value, Item = a.Item },
					b => new { NumeroOrdem = b.NumeroOrdem, Item = b.Item },
					(a, b) => new { RejeicaoCustoOnline = a, ItemNotaFiscalEntrada = b }
				)
				.Join(dbContext.ItensFiliaisEstoque,
					a => new {
						CodigoFilial = a.ItemNotaFiscalEntrada.CodigoFilial,
						CodigoProduto = a.ItemNotaFiscalEntrada.CodigoProduto
					},
					b => new {
						CodigoFilial = b.CodigoFilial,
						CodigoProduto = b.CodigoProduto
					},
					(a, b) => new { a.RejeicaoCustoOnline, a.ItemNotaFiscalEntrada, ItemFilialEstoque = b }
				)
				.Where(p => p.RejeicaoCustoOnline.Tipo == "E")
				.Where(p => p.RejeicaoCustoOnline.NumeroOrdem == numeroOrdem)
				.Where(p => p.RejeicaoCustoOnline.Situacao == situacao)
				.Where(p => p.RejeicaoCustoOnline.CodigoMotivo == (int)CodigoMotivoRejeicaoCustoMedio.EntradaNotaSaldoAnteriorNegativo)
				.Where(p => p.ItemNotaFiscalEntrada.Quantidade > 0)
				.Where(p => p.ItemFilialEstoque.SaldoEstoque < 0)
				.Select(p => new OutputInconsistenciaItem
				{
					Item = p.ItemNotaFiscalEntrada.Item,
					CodigoProduto = p.ItemNotaFiscalEntrada.CodigoProduto,
					Descricao = p.ItemNotaFiscalEntrada.Produto.Complemento.DescricaoLonga
				})
				.Distinct()
				.ToList();

			// An empty list, not null, when nothing matches.
			return itens;
		}
	}
}
