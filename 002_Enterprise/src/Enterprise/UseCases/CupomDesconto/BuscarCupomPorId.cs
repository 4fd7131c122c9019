/*
 * Loads one discount coupon by id, eagerly including its product links (with each product) and its
 * branch links, then copies it into flat output records. Executar wraps the whole lookup in a
 * try/catch, so any exception is turned into a result by ObterResultadoOperacaoParaExcecao instead
 * of propagating. A coupon that is not found is not an error: the result is SUCCESS with a null
 * Resultado. Branch details come from one extra query per linked branch on the same context.
 */
using Microsoft.EntityFrameworkCore;
using Enterprise.Models;
using Enterprise.DB;
using Enterprise.Utils;

namespace Enterprise.UseCases.CupomDesconto;

public class BuscarCupomPorId
{
    public ResultadoOperacao<CupomDescontoOutput> Executar(int id, EnterpriseDBContext dbContext)
    {
        try
        {
            var cupom = _ObterCupom(id, dbContext);

            return new ResultadoOperacao<CupomDescontoOutput>
            {
                Resultado = cupom, 
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<CupomDescontoOutput>.Obter(ex);
        }
    }

    private CupomDescontoOutput? _ObterCupom(int idCupom, EnterpriseDBContext dbContext)
    {
        // SingleOrDefault throws if more than one coupon matches the id, and that exception
        // reaches Executar's catch. The Includes load ProdutosCupom, each Produto and FilaisCupom
        // together with the coupon.
        var cupom = dbContext.CuponsDesconto
            .Include(x => x.ProdutosCupom)
            .ThenInclude(x => x.Produto)
            .Include(x => x.FilaisCupom)
            .Where(x => x.Id == idCupom)
            .SingleOrDefault();

        if(cupom == null)
        {
	        return null;
        }

        return _MontarCupomOutput(cupom, dbContext);
    }
    
    private CupomDescontoOutput _MontarCupomOutput(Models.CupomDesconto cupom, EnterpriseDBContext dbContext)
    {
        // Both lists start empty, so a coupon with no branches or products returns empty lists,
        // not null.
        var cupomOutput = new CupomDescontoOutput
        {
            Id = cupom.Id,
            Descricao = cupom.Descricao,
            TipoDesconto = cupom.TipoDesconto,
            ValidadeInicial = cupom.ValidadeInicial,
            ValidadeFinal = cupom.ValidadeFinal,
            MaximoUtilizacao = cupom.MaximoUtilizacao,
            ValorMinimoVenda = cupom.ValorMinimoVenda,
            ClienteMais = cupom.ClienteMais,
            ValorDesconto = cupom.ValorDesconto,
            Inativo = cupom.Inativo,
            Acumulativo = cupom.Acumulativo,
            AplicavelSobreProdutoEmOferta = cupom.AplicavelSobreProdutoEmOferta,
            Filiais = new List<CupomDescontoFilialOutput>(),
            Produtos = new List<CupomDescontoProdutoOutput>()
        };
        
        // Each branch link runs its own query. For example, a coupon linked to three branches
        // issues three extra queries. If no Filial has the code, filial is null and reading its
        // fields throws, which Executar turns into an error result.
        cupom.FilaisCupom.ForEach(f =>
        {
	       var filial = dbContext.Filiais.Where(x => x.CodigoFilial == f.CodigoFilial).SingleOrDefault();
	       
	       cupomOutput.Filiais.Add(
		       new CupomDescontoFilialOutput
		       {
			       Codigo = filial.CodigoFilial,
			       Nome = filial.Nome,
			       Oid = filial.Oid
		       }
	       );
        });
        
        // These products were already loaded by ThenInclude, so this loop issues no queries.
        cupom.ProdutosCupom.ForEach(p =>
        {
            cupomOutput.Produtos.Add(
                new CupomDescontoProdutoOutput
                {
                    Codigo = p.Produto.Codigo,
                    Descricao = p.Produto.DescricaoCurta
                }
            );
        });

        return cupomOutput;
    }
}

public record CupomDescontoOutput
{
    public int Id { get; set; }
    public string Descricao { get; set; }
    public int TipoDesconto { get; set; }
    public DateTime ValidadeInicial { get; set; }
    public DateTime ValidadeFinal { get; set; }
    public int MaximoUtilizacao { get; set; }
    public decimal? ValorMinimoVenda { get; set; }
    public string ClienteMais { get; set; }
    public decimal? ValorDesconto { get; set; }
    public bool Inativo { get; set; }
    public bool Acumulativo { get; set; }
    public bool AplicavelSobreProdutoEmOferta { get; set; }
    /// <summary>
    /// AtualizadoEm and OidUsuario are never set here, so they keep their defaults,
    /// DateTime.MinValue and 0.
    /// </summary>
    public DateTime AtualizadoEm { get; set; }
    public int OidUsuario { get; set; }
    public List<CupomDescontoFilialOutput> Filiais { get; set; }
    public List<CupomDescontoProdutoOutput> Produtos { get; set; }
}

public record CupomDescontoFilialOutput
{
    public int Oid { get; set; }
    public string Codigo { get; set; }
    public string Nome { get; set; }
}

public record CupomDescontoProdutoOutput
{
    public string Codigo { get; set; }
    public string Descricao { get; set; }
}
