/*
 * Lists the e-commerce brands of one enabled platform, narrowed by optional filters and ordered by
 * Id. Executar validates the platform first. It then calls _ContinuarAposValidacoes, which wraps
 * the result of _ObterDadosNoBanco in ListarMarcasECommerceOutput. Failed checks and exceptions
 * are returned as an ERRO result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MarcaECommerce;

public class ListarMarcasECommerce
{
    public ResultadoOperacao<ListarMarcasECommerceOutput> Executar(ListarMarcasECommerceInput filtros, EnterpriseDBContext dbContext)
    {
        try
        {
            var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);
            if (resultadoValidacao.DadosValidos)
            {
                return _ContinuarAposValidacoes(filtros, dbContext);
            }
            
            return new ResultadoOperacao<ListarMarcasECommerceOutput>
            {
                Resultado = null,
                Status = StatusOperacao.ERRO,
                Erro = new ErroSistema()
                {
                    CodigoErro = "E000A",
                    Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                        { { "%mensagem", resultadoValidacao.Mensagem } })
                }
            };
        }
        catch (Exception e)
        {
            return ObterResultadoOperacaoParaExcecao<ListarMarcasECommerceOutput>.Obter(e);
        }
    }

    public ResultadoValidacao<ListarMarcasECommerceInput> _ExecutarValidacoes(ListarMarcasECommerceInput filtros, EnterpriseDBContext dbContext)
    {
        // The platform lookup is wrapped once per call and shared by the existence check and the
        // disabled check.
        var ObterPlataformaECommerce = new MemoizeNoArguments<PlataformaECommerce?>(() =>
        {
            return dbContext.PlataformasECommerce.Where(x => x.Oid == filtros.OidPlataforma).SingleOrDefault();
        }).Memoize();

        return new PipelineValidacoes<ListarMarcasECommerceInput>(filtros)
            .Adicionar(_ => filtros.OidPlataforma > 0,
                "É obrigatório informar o OidPlataforma.")
            .Adicionar(_ => ObterPlataformaECommerce() != null,
                $"Plataforma ECommerce não encontrada para o OidPlataforma ({filtros.OidPlataforma}) informado.")
            .Adicionar(_ => !ObterPlataformaECommerce()!.Desativado.Value,
                $"A Plataforma ECommerce de Oid ({filtros.OidPlataforma}) está desativada.")
            .Executar();
    }

    private ResultadoOperacao<ListarMarcasECommerceOutput> _ContinuarAposValidacoes(ListarMarcasECommerceInput filtros, EnterpriseDBContext dbContext)
    {
        var dados = _ObterDadosNoBanco(filtros, dbContext);
        return new ResultadoOperacao<ListarMarcasECommerceOutput>
        {
            Resultado = new ListarMarcasECommerceOutput()
            {
                MarcasECommerce = dados
            },
            Erro = null,
            Status = StatusOperacao.SUCESSO
        };
    }

    private List<Models.MarcaECommerce> _ObterDadosNoBanco(ListarMarcasECommerceInput filtros, EnterpriseDBContext dbContext)
    {
        var queryBase = dbContext.MarcasECommerce.Where(x => x.PlataformaECommerceOid == filtros.OidPlataforma);

        // Id and Codigo filter only when greater than zero; null, 0 or negative values leave the
        // query unchanged.
        queryBase = filtros.Id.GetValueOrDefault() > 0 ?
            queryBase.Where(x => x.Id == filtros.Id!.Value) : queryBase;

        queryBase = filtros.Codigo.GetValueOrDefault() > 0 ?
            queryBase.Where(x => x.Codigo == filtros.Codigo!.Value) : queryBase;

        // A null or empty Nome makes the predicate true. Otherwise, only brands whose Nome begins
        // with the given text are kept.
        queryBase = queryBase.Where(x => !string.IsNullOrEmpty(filtros.Nome) ? x.Nome.StartsWith(filtros.Nome) : true);

        // CodigoCatalogo has three cases. Null applies no filter, and 0 keeps brands whose
        // CodigoCatalogo is null or 0. Any other value, such as 5, keeps only exact matches.
        queryBase = !filtros.CodigoCatalogo.HasValue ? queryBase :
                    filtros.CodigoCatalogo.Value == 0 ? queryBase.Where(x => (x.CodigoCatalogo ?? 0) == 0) :
                    queryBase.Where(x => x.CodigoCatalogo == filtros.CodigoCatalogo.Value);
                    
        queryBase = queryBase.OrderBy(x => x.Id);

        // The composed query runs against the database only here, after all filters and the
        // ordering are applied.
        return queryBase.ToList();
    }
}

public class ListarMarcasECommerceOutput
{
    public List<Models.MarcaECommerce> MarcasECommerce;
}

/// <summary>
/// OidPlataforma must be positive and name an existing, enabled platform; the nullable fields are
/// optional filters.
/// </summary>
public class ListarMarcasECommerceInput
{
    public int OidPlataforma { get; set; }
    public int? Id { get; set; }
    public int? Codigo { get; set; }
    public string? Nome { get; set; }
    public int? CodigoCatalogo { get; set; }
}
