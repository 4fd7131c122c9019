/*
 * Loads the data needed to record a debit note for an advance payment: the order's future-delivery
 * items with their product data, the order's value totals per delivery type, and the TPO
 * integration values keyed by enum. Each method reads through the database context passed in its
 * tuple argument and builds its result with LINQ queries.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.TPO;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.NotaFiscalEletronica
{
	public partial class GravarNotaDebitoPagamentoAntecipado : IGravarNotaDebitoPagamentoAntecipado
	{
		/// <summary>
		/// The inner join drops any item whose product code has no matching product row, and only
		/// items with delivery type "F" are kept. Padded text columns are trimmed at the end, and a
		/// null price becomes 0.
		/// </summary>
		private List<ItemPedido> CarregarItemPedido((int numeroPedido, EnterpriseDBContext db) dto)
		{
			return (from a in dto.db.ItensPedidos.Join(dto.db.Produtos,
							 a => a.CodigoProduto,
							 b => b.Codigo,
							 (a, b) => new { ItemPedido = a, Produto = b })
							.Where(p => p.ItemPedido.NumeroPedido == dto.numeroPedido && p.ItemPedido.TipoEntrega == "F")
			 select new ItemPedido()
			 {
				 TipoEntrega = a.ItemPedido.TipoEntrega,
				 CodigoFilial = a.ItemPedido.CodigoFilial,
				 Preco = a.ItemPedido.Preco ?? 0,
				 Quantidade = a.ItemPedido.Quantidade,
				 Unidade = a.ItemPedido.Unidade.TrimEnd(),
				 NumeroItem = a.ItemPedido.NumeroItem,
				 Produto = new Produto()
				 {
					 Codigo = a.Produto.Codigo,
					 DigitoVerificador = a.Produto.DigitoVerificador.TrimEnd(),
					 Origem = a.Produto.Origem.TrimEnd(),
					 CodigoClassificacaoFiscal = a.Produto.CodigoClassificacaoFiscal.TrimEnd()
				 }
			 }).ToList();
		}

		private TotalTipoEntrega DefinirTotalPorTipoEntrega((int numeroPedido, EnterpriseDBContext db) dto)
		{
			// Groups the order's items by delivery type and sums price times quantity in each
			// group, so a null sum becomes 0.
			var result = (from p in dto.db.ItensPedidos.Where(p => p.NumeroPedido == dto.numeroPedido)
						  group p by p.TipoEntrega into pp
						  select new
						  {
							  TipoEntrega = pp.Key,
							  Preco = pp.Sum(q => q.Preco * q.Quantidade) ?? 0
						  }).ToList();

			// Matches C, E and F without regard to case, so groups "f" and "F" both add to
			// EntregaFutura. A type with no items sums to 0; for example, F items 10×2 and 5×1
			// give EntregaFutura 25.
			return new TotalTipoEntrega()
			{
				EntregaCaixa = result.Where(t => String.Compare(t.TipoEntrega, "C", true) == 0).Sum(u => u.Preco),
				EntregaExpedicao = result.Where(t => String.Compare(t.TipoEntrega, "E", true) == 0).Sum(u => u.Preco),
				EntregaFutura = result.Where(t => String.Compare(t.TipoEntrega, "F", true) == 0).Sum(u => u.Preco)
			};
		}

		private static ResultadoOperacao<Dictionary<CodigosTpoIntegracao, string>> CarregarNaturezaOperacao((Tpo Tpo, EnterpriseDBContext contextoDB) dto)
		{
			EnterpriseDBContext db = dto.contextoDB;
			ObterValorIntegracoesTpO eo = new ObterValorIntegracoesTpO();

			ResultadoOperacao<List<ValorIntegracaoTpOOutput>> res =
				eo.Executar(
					new ObterValorIntegracoesTpOInput()
					{
						TpOOid = dto.Tpo.Oid,
						TpOIntegracaoOid = new int[]
						{
							// Integrações que a nota de débito lê (validações e gravação). As da versão anterior
							// (CFOP_1602_1556, CFOP_1603_1409, CFOP_1604_1411, TextoCliente, TextoAplicacao, TextoAprovacao,
							// ConformeRequisicao, ContaCreditoTrocaGarantiaRevenda) não existem em CodigosTpoIntegracao.
							(int)CodigosTpoIntegracao.CFO_TPO,
							(int)CodigosTpoIntegracao.CFO_TPO_CONS_FORAEST,
							(int)CodigosTpoIntegracao.TPO_NATUREZA_DA_OPERACAO,
							(int)CodigosTpoIntegracao.FINALIDADE_NFE,
							(int)CodigosTpoIntegracao.INTEGRA_FAT,
							(int)CodigosTpoIntegracao.INTEGRA_REC,
							(int)CodigosTpoIntegracao.INTEGRA_CTB,
							(int)CodigosTpoIntegracao.INTEGRA_LIF
						}
					}, dbContext: db, true);

			// On success, ToDictionary throws if two values share an integration id; on failure,
			// Resultado is null and only Status and Erro are carried over.
			return new ResultadoOperacao<Dictionary<CodigosTpoIntegracao, string>>
			{
				Status = res.Status,
				Erro = res.Erro,
				Resultado = res.Status == StatusOperacao.SUCESSO ?
					res.Resultado.ToDictionary(g => (CodigosTpoIntegracao)g.TpOIntegracaoOid, h => h.Valor) : null
			};
		}
	}
}
