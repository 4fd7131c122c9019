/*
 * Finds legal-entity records classified under a category that descends from LOJA_COMPRA and turns
 * each into a LojaCompraOutput. Executar delegates to _ObterNoBanco and turns any thrown exception
 * into an error result instead of letting it propagate. _ObterNoBanco loads the descendant
 * category ids once, filters companies with their classifications and categories included, and
 * passes each company, with the same id list, to _GerarLojaCompraOutput, which keeps only matching
 * categories as specializations.
 */
using Enterprise.DB;
using Enterprise.Oids;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.LojaCompra
{
	public class BuscarLojasCompras
	{
		public ResultadoOperacao<BuscarLojasComprasOutput> Executar(BuscarLojasComprasInput filtros, EnterpriseDBContext dbContext)
		{
			try
			{
				return _ObterNoBanco(filtros, dbContext);
			}
			catch (Exception ex)
			{
				return ObterResultadoOperacaoParaExcecao<BuscarLojasComprasOutput>.Obter(ex);
			}
		}

		public ResultadoOperacao<BuscarLojasComprasOutput> _ObterNoBanco(BuscarLojasComprasInput filtros, EnterpriseDBContext dbContext)
		{
			// Ids of categories listed directly below LOJA_COMPRA in Descendencias; this list is
			// used both to filter companies and to build their specializations.
			List<int> oidsDescendeciaLojasCompras = dbContext.Descendencias.Where(x => x.OidCategoriaSuperior == Oid.Categoria.LOJA_COMPRA).Select(x => x.OidCategoriaInferior).ToList();

			// A null filter becomes an empty one: Oid 0 then keeps every record above 7, and
			// records with blank names are excluded.
			filtros = filtros ?? new BuscarLojasComprasInput();

			IQueryable<Models.PessoaJuridica> queryLojasCompras = dbContext.PessoasJuridicas.Select(x => x);

			// Example: Oid 12 matches only record 12; Oid 5 or 0 matches every record with an Oid
			// above 7.
			queryLojasCompras = queryLojasCompras.Where(x => filtros.Oid > 7 ? x.Oid == filtros.Oid : x.Oid > 7);
			queryLojasCompras = queryLojasCompras.Where(x => !string.IsNullOrEmpty(filtros.Nome) ? x.Nome.Contains(filtros.Nome) : !string.IsNullOrEmpty(x.Nome));
			queryLojasCompras = queryLojasCompras.Where(x => !string.IsNullOrEmpty(filtros.RazaoSocial) ? x.RazaoSocial.Contains(filtros.RazaoSocial) : true);
			queryLojasCompras = queryLojasCompras.Where(x => !string.IsNullOrEmpty(filtros.Cnpj) ? x.Identificador == filtros.Cnpj : true);
			// Keeps only companies with at least one classification in the descendant category
			// list.
			queryLojasCompras = queryLojasCompras.Where(x => x.Classificacoes != null && (oidsDescendeciaLojasCompras != null && x.Classificacoes.Where(y => oidsDescendeciaLojasCompras.Contains((Int32)y.CategoriaOid)).Count() > 0));

			queryLojasCompras = queryLojasCompras.Include(x => x.Classificacoes)
				.ThenInclude(x => x.Categoria);

			List<Models.PessoaJuridica> queryListaLojasCompras = queryLojasCompras.ToList();

			return new ResultadoOperacao<BuscarLojasComprasOutput>
			{
				Resultado = new BuscarLojasComprasOutput
				{
					LojasCompras = queryListaLojasCompras.Select(l => _GerarLojaCompraOutput(l, oidsDescendeciaLojasCompras)).ToList(),
				},
				Erro = null,
				Status = StatusOperacao.SUCESSO
			};
		}
		public LojaCompraOutput _GerarLojaCompraOutput(Models.PessoaJuridica lojaCompra, List<int> oidsDescendeciaLojasCompras)
		{
			// Reads Classificacoes loaded by the Include above.
			List<Models.Classificacao> CategoriasLojaCompra = lojaCompra.Classificacoes.Where(x => oidsDescendeciaLojasCompras.Contains(Convert.ToInt32(x.CategoriaOid))).ToList();
			List<Models.Categoria> categoriasLojasCompras = new();
			CategoriasLojaCompra?.ForEach(x => { categoriasLojasCompras.Add(x.Categoria); });
			LojaCompraOutput LojaCompras = new()
			{
				Oid = lojaCompra.Oid,
				Nome = lojaCompra.Nome,
				Cnpj = lojaCompra.Identificador,
				Especializacoes = new()
			};

			List<Models.Categoria> categorias = categoriasLojasCompras;
			categorias?.Where(x => x != null).ToList().ForEach(x =>
			{
				LojaCompras.Especializacoes.Add(new(x.Oid, x.Nome));
			});
			return LojaCompras;
		}
	}
}
