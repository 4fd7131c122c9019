/*
 * Builds a signed link to the product shelf lookup page for a given product and branch. It reads
 * the base URL from the branch's parameters, encodes the product, branch and optional sales area
 * into a payload, and signs it. It returns the link inside a ResultadoOperacao; any exception
 * becomes an error result instead of being thrown.
 */
using System;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Produto;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using System.Linq;

namespace Enterprise.UseCases.Produto
{
	public class PesquisaProdutoGerarLink
	{
		public ResultadoOperacao<string> Executar(PesquisaProdutoGerarLinkInput input, EnterpriseDBContext dbContext)
		{
			try
			{

				// The parameter is looked up for the branch's Oid. If the lookup has no result,
				// reading Resultado.Valor throws, and the catch below turns that into an error
				// result.
				var urlGondola = new ObterParametros().Executar(new ObterParametroInput()
				{
					NomeInterno = "URL_CONSULTA_PRODUTO_GONDOLA",
					OidItem = _ObterFilialOid.Invoke((input.Filial, dbContext))
				}, dbContext, true).Resultado.Valor;

				var payload = new ProdutoLinkPayload
				{
					CodigoProduto = input.CodigoProduto,
					Filial = input.Filial,
					AreaVenda = string.IsNullOrWhiteSpace(input.AreaVenda) ? null : input.AreaVenda
				};

				var d = ProdutoLinkPayloadCodec.Encode(payload);
				var sig = UrlSigner.ComputeSig(d);

				// Both the payload and its signature are URL-escaped, because encoded data can
				// contain characters such as '+', '/' or '='.
				var link = $"{urlGondola}/?D={Uri.EscapeDataString(d)}&A={Uri.EscapeDataString(sig)}";

				return new ResultadoOperacao<string>
				{
					Resultado = link,
					Status = StatusOperacao.SUCESSO,
					Erro = null
				};
			}
			catch (Exception ex)
			{
				return ObterResultadoOperacaoParaExcecao<string>.Obter(ex);
			}
		}
		/// <summary>
		/// Maps a branch code to its Oid through the MemoizeOneArgument wrapper. FirstOrDefault
		/// gives 0 when no branch has that code.
		/// </summary>
		private readonly Func<(string codigoFilial, EnterpriseDBContext dbContext), int> _ObterFilialOid = new MemoizeOneArgument<(string codigoFilial, EnterpriseDBContext dbContext), int>(new Func<(string codigoFilial, EnterpriseDBContext dbContext), int>(((string codigoFilial, EnterpriseDBContext dbContext) input) =>
		{
			var (codigoFilial, dbContext) = input;
			return dbContext.Filiais.Where(p => p.CodigoFilial == codigoFilial).Select(p => p.Oid).FirstOrDefault();
		}))
		.Memoize();
	}
	public class PesquisaProdutoGerarLinkInput
	{
		public string CodigoProduto { get; set; }
		public string Filial { get; set; }
		public string AreaVenda { get; set; }
	}
}
