/*
 * Lists the outgoing invoice items of one order that have a rejection of type "S" with the given
 * status and the returned-quantity-above-balance reason, and whose quantity exceeds the branch's
 * stock balance.
 */
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.CustoMedio
{
	public partial class AvaliarInconsistenciaEnviarReprocessamento : IAvaliarInconsistenciaEnviarReprocessamento
	{
		public List<OutputInconsistenciaItem> _AvaliarDevolucaoCompraQuantidadeDevolvidaMaiorSaldo(int numeroOrdem, SituacaoRejeicaoCustoOnline situacao, EnterpriseDBContext dbContext)
		{
			// Rejections join to invoice items on order number and item, and then to branch stock
			// on branch and product. Distinct then drops rows that repeat when several rejections
			// match one item.
			List<OutputInconsistenciaItem> rejeicaoCustoOnlines = (
				from a in dbContext.RejeicoesCustoOnline
				join b in dbContext.ItensNotasFiscaisSaidas on new { NumeroOrdem = (int)a.NumeroOrdem, B = a.Item } equals new { b.NumeroOrdem, B = b.Item }
				join c in dbContext.ItensFiliaisEstoque on new { b.CodigoFilial, b.CodigoProduto } equals new { c.CodigoFilial, c.CodigoProduto }
				where a.Tipo == "S"
				where a.NumeroOrdem == numeroOrdem
				where (int?)a.Situacao == (int?)situacao
				where a.CodigoMotivo == (int)CodigoMotivoRejeicaoCustoMedio.DevolucaoCompraQuantidadeDevolvidaMaiorSaldo
				where b.Quantidade > c.SaldoEstoque
				select new OutputInconsistenciaItem
				{
					Item = b.Item,
					CodigoProduto = b.CodigoProduto,
					Descricao = b.Produto.Complemento.DescricaoLonga
				}).Distinct().ToList();
			return rejeicaoCustoOnlines;
		}
	}
}
