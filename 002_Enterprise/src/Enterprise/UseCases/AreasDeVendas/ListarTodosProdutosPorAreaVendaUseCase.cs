/*
 * Returns one page of a sales area's product link rows, ordered by product code. Executar
 * normalises the paging inputs and opens a transaction on the passed context. It then validates
 * the user id and the area and hands the ordered query to Paging.GetPaged. Rows come back as
 * entity objects, not mapped to an output type. A failed validation gives an E000A error result,
 * and an exception rolls back and becomes an error result.
 */
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.DB.Utils;
using Enterprise.Models;
using Enterprise.UseCases.AreasDeVendas.Contratos;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.AreasDeVendas;

public class ListarTodosProdutosAreaVendas
{
    public AreaDeVendas _ObterAreaDeVendas(int oidAreaDeVendas, EnterpriseDBContext dbContext)
    {
        var areaDeVenda = dbContext.AreasDeVendas
        .Where(x => x.IndetificadorAreaDeVendas == oidAreaDeVendas)
        .SingleOrDefault();
        dbContext.DisposeEntity(areaDeVenda);
        return areaDeVenda;
    }
    public PagedResult<RelacionaAreaDeVendasProduto> _ObterProdutosAreaDeVenda(int oidAreaDeVendas, int numeroPagina, int tamanhoPagina, EnterpriseDBContext dbContext)
    {
        // Ordering by CodigoProduto gives the pages a defined order before GetPaged slices them.
        var produtosAreaDeVenda = dbContext.RelacionaAreasDeVendasProdutos
            .Where(x => x.OidAreaDeVenda == oidAreaDeVendas)
            .OrderBy(x => x.CodigoProduto);

        return Paging.GetPaged(produtosAreaDeVenda, numeroPagina, tamanhoPagina);
    }

    public ResultadoOperacao<PagedResult<RelacionaAreaDeVendasProduto>> Executar(
        int oidAreaVendas,
        int numeroPagina,
        int tamanhoPagina,
        int? oidUsuario,
        EnterpriseDBContext dbContext,
        ITransactionContext transactionContext)
    {
        try
        {
            // Non-positive inputs fall back to defaults, so page size 0 and page -3 become 10 and
            // 1; positive values pass through unchanged.
            tamanhoPagina = tamanhoPagina > 0 ? tamanhoPagina : 10;
            numeroPagina = numeroPagina > 0 ? numeroPagina : 1;

            transactionContext.BeginTransaction(dbContext);

            ResultadoValidacao<int> validacao = _ExecutarValidacoes(oidAreaVendas, oidUsuario, dbContext);
            ResultadoOperacao<PagedResult<RelacionaAreaDeVendasProduto>> resultadoOperacao = validacao.DadosValidos
             ? _ContinuarAposValidacao(oidAreaVendas, numeroPagina, tamanhoPagina, oidUsuario, dbContext, transactionContext)
             : new ResultadoOperacao<PagedResult<RelacionaAreaDeVendasProduto>>
             {
                 Resultado = null,
                 Status = StatusOperacao.ERRO,
                 Erro = new ErroSistema
                 {
                     CodigoErro = "E000A",
                     Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>{
                        { "%mensagem", validacao.Mensagem}
                    }),
                 },
             };

            // Only reads happen here, so the commit just ends the transaction on either branch.
            transactionContext.Commit();

            return resultadoOperacao;
        }
        catch (Exception excecao)
        {
            transactionContext.Rollback();
            return ObterResultadoOperacaoParaExcecao<PagedResult<RelacionaAreaDeVendasProduto>>.Obter(excecao);
        }
    }


    /// <summary>
    /// Only two checks apply here: the user id and whether the area exists.
    /// </summary>
    public ResultadoValidacao<int> _ExecutarValidacoes(int oidAreaVendas, int? oidUsuario, EnterpriseDBContext dbContext)
    {
        var pipeline = new PipelineValidacoes<int>(oidAreaVendas)
            .Adicionar(_ => oidUsuario > 0, _ => "Não foi possível obter o OidUsuario através do Token.")
            .Adicionar(_ => _ObterAreaDeVendas(oidAreaVendas, dbContext) is not null, _ => $"Área de vendas  [{oidAreaVendas}] não cadastrada.");

        return pipeline.Executar();
    }

    public ResultadoOperacao<PagedResult<RelacionaAreaDeVendasProduto>> _ContinuarAposValidacao(int oidAreaVendas, int numeroPagina, int tamanhoPagina, int? oidUsuario, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
    {
        // A valid area with no linked products still succeeds, with whatever empty page GetPaged
        // builds.
        return new ResultadoOperacao<PagedResult<RelacionaAreaDeVendasProduto>>
        {
            Status = StatusOperacao.SUCESSO,
            Erro = null,
            Resultado = _ObterProdutosAreaDeVenda(oidAreaVendas, numeroPagina, tamanhoPagina, dbContext)
        };
    }
}
