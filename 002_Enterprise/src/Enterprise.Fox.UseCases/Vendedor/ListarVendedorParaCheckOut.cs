/*
 * Runs the checkout vendor-listing use case and copies its vendors into flat
 * VendedorCheckOutFoxOutPut rows. It keeps those rows in a static cache and returns only the
 * status, the error and a row count. Both listing methods open a database context, run the use
 * case and map each vendor, and they replace the cache only on success. ObterItem then reads one
 * cached row by position, so callers must list first and fetch rows afterwards. The cache is
 * static, so every instance shares it, and the last successful listing wins.
 */
using Enterprise.DB;
using Enterprise.Fox.UseCases.Utils;
using Enterprise.UseCases;
using Enterprise.UseCases.Vendedor;

namespace Enterprise.Fox.UseCases.Vendedor;

public class ListarVendedoresParaCheckOut
{
	private static List<VendedorCheckOutFoxOutPut> ListaCache;

	public ResultadoOperacaoFox _(int usuarioOID, string codigo)
	{
		try
		{
			using (EnterpriseDBContext contexto = new ObterDBContext().Obter())
			{
				// An empty code becomes null, so the use case gets empty strings and null in the
				// same way.
				ListarVendedoresCheckOutInput input = new ListarVendedoresCheckOutInput()
				{
					OidUsuario = usuarioOID,
					Codigo = codigo == string.Empty ? null : codigo
				};

				var output = new global::Enterprise.UseCases.Vendedor.ListarVendedoresParaCheckOut()
								 .Executar(input, contexto);
				if (output.Status == StatusOperacao.SUCESSO)
				{
					var listaFox = new List<VendedorCheckOutFoxOutPut>();

					output.Resultado.Vendedores.ForEach(Vendedor =>
					{
						// A null CodigoFilial becomes a single space and a null AreaDeVenda
						// becomes 0.
						listaFox.Add(new VendedorCheckOutFoxOutPut()
						{
							CodVend = Vendedor.Codigo,
							Nome = Vendedor.Nome,
							Oid = Vendedor.Oid,
							Filial = Vendedor.CodigoFilial == null ? " " : Vendedor.CodigoFilial,
							CodGer = Vendedor.CodigoGerente,
							AreaVend = Vendedor.AreaDeVenda.GetValueOrDefault(),
							RPessoa = Vendedor.PessoaOid,
						});
					});
					// On failure the cache is left alone, so ObterItem still returns rows from the
					// previous successful listing.
					ListaCache = listaFox;
				}
				// Registros is a count, not the rows; after a failure it is 0 even if an older
				// cache exists.
				return new ResultadoOperacaoFox()
				{
					Erro = output.Erro,
					Status = output.Status,
					Registros = output.Status == StatusOperacao.SUCESSO ? ListaCache.Count : 0
				};
			}
		}
		catch (Exception err)
		{
			// Any exception, including one from opening the context, is returned as a result
			// instead of being thrown.
			return ResultadoOperacaoFox.ObterResultadoExcecao(err);
		}
	}

	public ResultadoOperacaoFox ListarTodosVendedores()
	{
		try
		{
			using (EnterpriseDBContext contexto = new ObterDBContext().Obter())
			{
				// Only ListarTodos is set here; OidUsuario and Codigo are left unset.
				ListarVendedoresCheckOutInput input = new ListarVendedoresCheckOutInput()
				{
					ListarTodos = true
				};

				var output = new global::Enterprise.UseCases.Vendedor.ListarVendedoresParaCheckOut()
								 .Executar(input, contexto);
				if (output.Status == StatusOperacao.SUCESSO)
				{
					var listaFox = new List<VendedorCheckOutFoxOutPut>();

					output.Resultado.Vendedores.ForEach(Vendedor =>
					{
						listaFox.Add(new VendedorCheckOutFoxOutPut()
						{
							CodVend = Vendedor.Codigo,
							Nome = Vendedor.Nome,
							Oid = Vendedor.Oid,
							Filial = Vendedor.CodigoFilial == null ? " " : Vendedor.CodigoFilial,
							CodGer = Vendedor.CodigoGerente,
							AreaVend = Vendedor.AreaDeVenda.GetValueOrDefault(),
							RPessoa = Vendedor.PessoaOid,
						});
					});
					ListaCache = listaFox;
				}
				return new ResultadoOperacaoFox()
				{
					Erro = output.Erro,
					Status = output.Status,
					Registros = output.Status == StatusOperacao.SUCESSO ? ListaCache.Count : 0
				};
			}
		}
		catch (Exception err)
		{
			return ResultadoOperacaoFox.ObterResultadoExcecao(err);
		}
	}

	public VendedorCheckOutFoxOutPut ObterItem(int id)
	{
		if (ListaCache != null)
		{
			// id is 1-based, so ObterItem(1) gives the first row; 0 or any value above Count
			// throws ArgumentOutOfRangeException.
			return ListaCache[id - 1];
		}
		// Before any successful listing there is no cache, so the result is null.
		return null;
	}
}
