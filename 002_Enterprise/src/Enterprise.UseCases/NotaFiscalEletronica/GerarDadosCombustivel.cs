/*
 * Copies fuel data from a product's complement record onto one electronic invoice item and saves
 * it, all inside one transaction. Executar opens the transaction, runs _GravarDadosCombustivel,
 * then commits; on any exception it rolls back and returns the exception as an operation result.
 * _GravarDadosCombustivel gets the description for the ANP code through _ObterDescricaoCodigoANP.
 * It fills the retained monophasic ICMS fields only when the item's CST is 61.
 */
using System;
using System.Linq;

using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
namespace Enterprise.UseCases.NotaFiscalEletronica
{
	public class GerarDadosCombustivel
	{
		public ResultadoOperacao<bool> Executar(int NumeroOrdem, int NumeroItem, string codigoProduto, string UFConsumo, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
		{
			try
			{
				transactionContext.BeginTransaction(dbContext);

				var resultado = new ResultadoOperacao<bool>
				{
					Status = StatusOperacao.SUCESSO,
					Resultado = _GravarDadosCombustivel(NumeroOrdem, NumeroItem, codigoProduto, UFConsumo, dbContext),
					Erro = null
				};

				// The commit also runs when the write step returned false; SaveChanges was never
				// called in that case, so nothing changes.
				transactionContext.Commit();
				return resultado;
			}
			catch (Exception e)
			{
				transactionContext.Rollback();
				return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
			}
		}

		private bool _GravarDadosCombustivel(int NumeroOrdem, int NumeroItem, string codigoProduto, string UFConsumo, EnterpriseDBContext dbContext)
		{
			const int CST_SUBSTITUTO = 61;
			var item = dbContext.DadosItemNFe.FirstOrDefault(p => p.NumeroDeOrdem == NumeroOrdem && p.NumeroItem == NumeroItem);
			// A missing item, a missing complement or a complement without an ANP code each return
			// false before any field is written.
			if (item == null)
			{
				return false;
			}
			var produtoComplemento = dbContext.ProdutosComplemento.FirstOrDefault(p => p.CodigoProduto == codigoProduto);
			if (produtoComplemento == null)
			{
				return false;
			}
			if (produtoComplemento.CodigoANP == null)
			{
				return false;
			}
			var CodigoANP = produtoComplemento.CodigoANP;
			var DescricaoANP = _ObterDescricaoCodigoANP(CodigoANP, dbContext);

			item.CodigoANP = CodigoANP;
			item.DescricaoANP = DescricaoANP;
			item.UFConsumidor = UFConsumo;
			item.PercentualGLP = produtoComplemento.PercentualGLP;
			item.PercentualGNN = produtoComplemento.PercentualGNN;
			item.PercentualGNI = produtoComplemento.PercentualGNI;
			item.ValorPartida = produtoComplemento.ValorPartida;
			// For example, QuantidadeTributada 1000 and PercentualADRemIcms 1.2 give
			// ValorICMSMonoRET 1200; otherwise the three fields are zeroed, which clears values
			// left by an earlier run.
			if (produtoComplemento.PercentualADRemIcms > 0 && item.CST == CST_SUBSTITUTO)
			{
				item.QuantidadeBCMonoRet = item.QuantidadeTributada;
				item.PercentualADRemIcmsRET = produtoComplemento.PercentualADRemIcms;
				item.ValorICMSMonoRET = item.QuantidadeBCMonoRet * item.PercentualADRemIcmsRET;
			}
			else
			{
				item.QuantidadeBCMonoRet = 0;
				item.PercentualADRemIcmsRET = 0;
				item.ValorICMSMonoRET = 0;
			}

			dbContext.SaveChanges();
			return true;
		}

		private string _ObterDescricaoCodigoANP(decimal CodigoANP, EnterpriseDBContext dbContext)
		{
			// An ANP code missing from CodigosANP yields an empty description, and the item is
			// still saved.
			string retorno = "";
			var codigoAnpEntity = dbContext.CodigosANP.FirstOrDefault(p => p.Codigo == CodigoANP);
			if (codigoAnpEntity != null)
				retorno = codigoAnpEntity.Descricao;
			return retorno;
		}
	}
}
