/*
 * Fetches one e-commerce product by Id with its related data and returns it as an output record
 * with a sale price and EAN filled in. Executar validates only that Id is positive, sending
 * failures to an E000A error and exceptions to an error result through the catch. A missing
 * product is not an error: the result is SUCCESS with a null ProdutoECommerce. For a found
 * product, the converter receives a SKU list queried separately, and then price and EAN are
 * resolved from the ERP product code.
 */
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.Empresa;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Produto;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Enterprise.UseCases.ProdutoECommerce.Conversores;

namespace Enterprise.UseCases.ProdutoECommerce;

public class ObterProdutoECommerce
{
    public ResultadoOperacao<ObterProdutoECommerceOutput> Executar(ObterProdutoECommerceInput filtros, EnterpriseDBContext dbContext)
    {
        try
        {
            var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

            var resultado = (resultadoValidacao.DadosValidos) switch
            {
                true => _ContinuarAposValidacoes(filtros, dbContext),
                false => new ResultadoOperacao<ObterProdutoECommerceOutput>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A",
                            new Dictionary<string, string>
                                { { "%mensagem", resultadoValidacao.Mensagem } })
                    }
                }
            };

            return resultado;
        }
        catch (Exception excecao)
        {
            return ObterResultadoOperacaoParaExcecao<ObterProdutoECommerceOutput>.Obter(excecao);
        }
    }

    public ResultadoValidacao<ObterProdutoECommerceInput> _ExecutarValidacoes(ObterProdutoECommerceInput filtros, EnterpriseDBContext dbContext)
    {
        var resultadoValidacao = new PipelineValidacoes<ObterProdutoECommerceInput>(filtros)
            .Adicionar(_ => filtros.Id > 0, _ => "É obrigatório informar o Id do ProdutoECommerce (valor maior que 0).")
            .Executar();

        return resultadoValidacao;
    }
    private ResultadoOperacao<ObterProdutoECommerceOutput> _ContinuarAposValidacoes(ObterProdutoECommerceInput filtros, EnterpriseDBContext dbContext)
    {
        // Loads brand, SKU, categories with their category, subcategory, department, platform and
        // both variation characteristics with their catalog characteristic in one query;
        // SingleOrDefault throws if more than one row matches, and Executar's catch turns that
        // into an error result.
        var produtoECommerce = dbContext.ProdutosECommerce
            .Include(x => x.MarcaECommerce)
            .Include(x => x.SkuProdutoECommerce)
            .Include(x => x.CategoriasProdutoECommerce).ThenInclude(x => x.CategoriaECommerce)
            .Include(x => x.SubCategoriaECommerce)
            .Include(x => x.DepartamentoECommerce)
            .Include(x => x.PlataformaECommerce)
            .Include(x => x.CaracteristicaVariacaoUm).ThenInclude(x => x.CaracteristicaCatologo)
            .Include(x => x.CaracteristicaVariacaoDois).ThenInclude(x => x.CaracteristicaCatologo)            
            .Where(x => x.Id == filtros.Id)
            .SingleOrDefault();

        return new ResultadoOperacao<ObterProdutoECommerceOutput>
        {
            Resultado = new ObterProdutoECommerceOutput
            {
                ProdutoECommerce = produtoECommerce != null ? GerarProdutoECommerceOutput(dbContext, produtoECommerce, filtros.Id) : null
            },
            Status = StatusOperacao.SUCESSO,
            Erro = null
        };
    }

    private ProdutoECommerceOutput GerarProdutoECommerceOutput(EnterpriseDBContext dbContext, Models.ProdutoECommerce produtoECommerce, int id)
    {
        // The SKU list is queried by ProdutoECommerceId separately from the loaded navigation, and
        // the Func is invoked once, on the next line.
        Func<List<SkuProdutoECommerce>> ObterListaProdutosECommerce = () => dbContext.SkusProdutosECommerce.Where(x => x.ProdutoECommerceId == id).ToList();
        var produtoECommerceOutput = produtoECommerce != null ? new ConversorProdutoECommerceOutput().Converter(produtoECommerce, ObterListaProdutosECommerce()) : null;
        // Sale price is zero when the ERP code is blank or no Produtos row has that code;
        // SingleOrDefault here also throws if two rows share the code.
        produtoECommerceOutput.PrecoVenda = string.IsNullOrWhiteSpace(produtoECommerceOutput.CodigoProdutoErp) ? decimal.Zero : dbContext.Produtos.Where(x => x.Codigo == produtoECommerceOutput.CodigoProdutoErp).SingleOrDefault()?.PrecoVenda ?? decimal.Zero;
        // EAN follows the same precedence as the listing: the loaded SKU's code, then
        // ObterEanProduto's Resultado for the ERP code, then an empty string.
        produtoECommerceOutput.Ean = !string.IsNullOrWhiteSpace(produtoECommerce.SkuProdutoECommerce.CodigoEan) 
            ? produtoECommerce.SkuProdutoECommerce.CodigoEan 
            : !string.IsNullOrWhiteSpace(produtoECommerceOutput.CodigoProdutoErp) 
                ? new ObterEanProduto().Executar(produtoECommerceOutput.CodigoProdutoErp, dbContext).Resultado 
                : string.Empty;
        return produtoECommerceOutput;
    }
}
