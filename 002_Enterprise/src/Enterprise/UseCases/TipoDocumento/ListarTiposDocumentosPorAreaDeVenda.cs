/*
 * Lists the document types allowed for a sales area. After checking that the area and the branch
 * exist, it loads the general document-type list and keeps only the oids produced by one of two
 * raw SQL queries. A per-branch parameter decides whether the first query, keyed by area and
 * payment form, is tried; when it is skipped or returns nothing, the second query, keyed by area
 * alone, supplies the list. Validation failures become E000A errors, and exceptions become error
 * results.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.UseCases.Parametro;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using Enterprise.Logging;

namespace Enterprise.UseCases.TipoDocumento;

public record ListarTiposDocumentosPorAreaDeVendaInput
{
    public int AreaDeVendasOid { get; set; }
    public int formaDePagarOid { get; set; }
    public int FilialOid { get; set; }
}

public class ListarTiposDocumentosPorAreaDeVenda
{
	public ResultadoOperacao<ListarTiposDocumentosOutPut> Executar(ListarTiposDocumentosPorAreaDeVendaInput filtros, ObterParametros obterParametros, EnterpriseDBContext dbContext)
	{
		try
		{
			var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

			if (resultadoValidacao.DadosValidos)
			{
				return _ContinuarAposValidacoes(filtros, obterParametros, dbContext);
			}
			else
			{
				return new ResultadoOperacao<ListarTiposDocumentosOutPut>
				{
					Resultado = null,
					Status = StatusOperacao.ERRO,
					Erro = new ErroSistema
					{
						CodigoErro = "E000A",
						Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
						{
							["%mensagem"] = resultadoValidacao.Mensagem
						})
					}
				};
			}
		}
		catch (System.Exception excecao)
		{
			return ObterResultadoOperacaoParaExcecao<ListarTiposDocumentosOutPut>.Obter(excecao);
		}
	}
	/// <summary>
	/// Both ids must be positive and must match an existing row. The existence messages are built
	/// by mensagemFn, while the positivity checks use fixed text.
	/// </summary>
	public ResultadoValidacao<string> _ExecutarValidacoes(ListarTiposDocumentosPorAreaDeVendaInput filtros, EnterpriseDBContext dbContext)
	{
		return new PipelineValidacoes<string>(null)
			.Adicionar(prmentro => filtros.AreaDeVendasOid > 0,
					mensagem: $"Oid Area de vendas precisar ser maior que zero"
					)
				.Adicionar(prmentro => _ObterAreaDeVendas((filtros.AreaDeVendasOid, dbContext)) != null,
					mensagemFn: prmentro => $"Área de vendas [{filtros.AreaDeVendasOid}] não cadastrada."
					)
				.Adicionar(prmentro => filtros.FilialOid > 0,
					mensagem: $"Oid Filial precisar ser maior que zero"
					)
				.Adicionar(prmentro => _ObterFilial(filtros.FilialOid, dbContext) != null,
					mensagemFn: prmentro => $"Filial [{filtros.FilialOid}] não cadastrada."
					)
				.Executar();
	}

	/// <summary>
	/// The full list from ListarTiposDocumentos is narrowed in place to the oids found by
	/// _ObterListaTiposDocumentosParaAreaDeVenda. An unsuccessful inner result is returned
	/// unchanged.
	/// </summary>
	public ResultadoOperacao<ListarTiposDocumentosOutPut> _ContinuarAposValidacoes(ListarTiposDocumentosPorAreaDeVendaInput filtros, ObterParametros obterParametros, EnterpriseDBContext dbContext)
	{
		var resultado = new ListarTiposDocumentos().Executar(1, dbContext);
		if (resultado.Status == StatusOperacao.SUCESSO)
		{
			var ListaOidsTiposDocumentosPermitidos = _ObterListaTiposDocumentosParaAreaDeVenda(filtros, obterParametros, dbContext);
			var tiposDocFiltrado = resultado.Resultado.TiposDocumentos.Where(t => ListaOidsTiposDocumentosPermitidos.Contains(t.Oid)).ToList();
			resultado.Resultado.TiposDocumentos = tiposDocFiltrado;
		}
		return resultado;
	}

	/// <summary>
	/// The second query runs whenever ListaOids is still empty, which covers both a parameter other
	/// than S and an S branch whose first query finds nothing. For example, parameter S with three
	/// matching itemRelacionado rows returns those three and skips the second query, while
	/// parameter N always uses the area grouping query.
	/// </summary>
	private List<int> _ObterListaTiposDocumentosParaAreaDeVenda(ListarTiposDocumentosPorAreaDeVendaInput filtros, ObterParametros obterParametros, EnterpriseDBContext dbContext)
	{
		var log = new Log("X");

        System.Collections.Generic.List<int> ListaOids = new System.Collections.Generic.List<int>();

		if (_ObterValorParametroExibirCheckoutEcfTipoDocumentoPermitidoParaFormaDePagamento(filtros.FilialOid, obterParametros, dbContext) == "S")
		{
			// FromSql takes a FormattableString, so the interpolated values are sent as database
			// parameters rather than spliced into the SQL text. AsNoTracking keeps these rows out
			// of the context's change tracking.
			var listaOidsTiposDocOrigem1 = dbContext.ItensRelacionados
            .FromSql(_ObterStringQueryItensRelacionados(filtros.AreaDeVendasOid, filtros.formaDePagarOid))
        .AsNoTracking()
        .Select(i => i.ItemOid).ToList();

			listaOidsTiposDocOrigem1.ForEach(item =>
			{
                ListaOids.Add(item);
            });
		}

		if (ListaOids.Count == 0)
		{
            var listaOidsTiposDocOrigem2 = dbContext.ItensRelacionados
                .FromSql(_ObterStringQueryItensAgrupamento(filtros.AreaDeVendasOid))
            .AsNoTracking()
            .Select(i => i.ItemOid).ToList();

            listaOidsTiposDocOrigem2.ForEach(item =>
            {
                ListaOids.Add(item);
            });

        }

		return ListaOids;
	}

	/// <summary>
	/// The first branch returns document-type items whose type descends from one of the listed
	/// categories. The second branch returns person items classified as FINANCEIRA or
	/// ADMINISTRADORA_CARTOES. Both branches are filtered by the fixed rpapel, the payment form and
	/// the sales area. UNION ALL keeps duplicates, and the caller only uses the result in a
	/// Contains check.
	/// </summary>
	public FormattableString _ObterStringQueryItensRelacionados(int AreaVendasOid, int formaDePagarOid)
	{
		return $@"
                    SELECT A.rItem 
                    FROM itemRelacionado A 
                        JOIN TIPODEDOCUMENTO_R T ON T.OID = A.RITEM 
                        JOIN DESCENDENCIA D on T.OID = D.RSUB 
                    WHERE A.rpapel = {28996} AND 
                        A.rGrupo = {formaDePagarOid} AND A.rAssociado = {AreaVendasOid}
                        AND D.rSuper IN ({11054}, 
                                        {11055}, 
                                        {11056}, 
                                        {16550}, 
                                        {8023}) 
                    UNION ALL 
                    SELECT A.rItem 
                    FROM itemRelacionado A 
                        JOIN PESSOA_R P ON P.OID = A.RITEM 
                        JOIN CLASSIFICACAO C ON P.OID=C.RITEM 
                    WHERE A.rpapel = {28996} AND 
                        A.rGrupo = {formaDePagarOid} AND A.rAssociado = {AreaVendasOid}
                        AND C.RCATEGORIA IN ({Oid.Classificacao.FINANCEIRA}, {Oid.Classificacao.ADMINISTRADORA_CARTOES})                    
                        ";
	}

	/// <summary>
	/// This query has the same two-branch shape, but the grouping role is resolved through the
	/// category internal name TIPO_DOCUMENTO_AREA_VENDAS. Only the sales area restricts the rows,
	/// with no payment-form or descendency condition.
	/// </summary>
	public FormattableString _ObterStringQueryItensAgrupamento(int AreaVendasOid)
	{
		return $@"
                    SELECT A.RItem 
                    FROM AGRUPAMENTO A 
                        JOIN TIPODEDOCUMENTO_R T ON T.OID = A.RITEM 
                    WHERE A.RPapel IN (Select oid from Categoria where nomeinterno = 'TIPO_DOCUMENTO_AREA_VENDAS') AND A.RGrupo = {AreaVendasOid}
                    UNION ALL 
                    SELECT A.RItem 
                    FROM AGRUPAMENTO A 
                        JOIN PESSOA_R P ON P.OID = A.RITEM 
                        JOIN CLASSIFICACAO C ON P.OID=C.RITEM 
                    WHERE A.RPapel IN (Select oid from Categoria where nomeinterno = 'TIPO_DOCUMENTO_AREA_VENDAS') AND A.RGrupo = {AreaVendasOid} 
                        AND C.RCATEGORIA IN ({Oid.Classificacao.FINANCEIRA}, {Oid.Classificacao.ADMINISTRADORA_CARTOES}) 
                        ";
	}

	/// <summary>
	/// SingleOrDefault returns null when no branch has the oid, which the validation reports as not
	/// registered. It throws if more than one row matches, and Executar catches that exception.
	/// </summary>
	private Func<int, EnterpriseDBContext, Models.Filial> _ObterFilial =
		new Memoize<int, EnterpriseDBContext, Models.Filial>(
			(FilialOid, dbContext) =>
			{
				var filial = dbContext.Filiais.Where(x => x.Oid == FilialOid).SingleOrDefault<Models.Filial>();
				dbContext.DisposeEntity(filial);
				return filial;
			})._();

	/// <summary>
	/// Reads the branch parameter with this internal name. A null or empty value becomes N, so the
	/// caller's comparison with S treats a missing setting as off.
	/// </summary>
	private Func<int, ObterParametros, EnterpriseDBContext, string> _ObterValorParametroExibirCheckoutEcfTipoDocumentoPermitidoParaFormaDePagamento =
		new Memoize<int, ObterParametros, EnterpriseDBContext, string>(
	        (oidFilial, obterParametros, dbContext) =>
	        {
	            return obterParametros.Executar(new ObterParametroInput
	            {
	                NomeInterno = "EXIBIR_CHECKOUT_ECF_TIPO_DOCUMENTO_PERMITIDO_PARA_FORMA_DE_PAGAMENTO",
	                OidItem = oidFilial
	            },
					dbContext, true).RBang().Valor
	                .Pipe(v => string.IsNullOrEmpty(v) ? "N" : v);
	        })._();

	/// <summary>
	/// The area id and the context are packed into one tuple because MemoizeOneArgument takes a
	/// single argument. The lookup matches IndetificadorAreaDeVendas, so SingleOrDefault yields
	/// null when no area has that identifier.
	/// </summary>
	private Func<(int IdAreaDeVendasOid, EnterpriseDBContext), Models.AreaDeVendas> _ObterAreaDeVendas =
		new MemoizeOneArgument <(int, EnterpriseDBContext), Models.AreaDeVendas>(
			(input) =>
			{
				var areaDeVendas = input.Item2.AreasDeVendas.Where(x => x.IndetificadorAreaDeVendas == input.Item1).SingleOrDefault<Models.AreaDeVendas>();
				input.Item2.DisposeEntity(areaDeVendas);
				return areaDeVendas;
			}).Memoize();
}
