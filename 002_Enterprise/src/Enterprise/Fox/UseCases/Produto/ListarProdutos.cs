/*
 * Runs the product listing use case for the given code or description text and returns its result
 * to the caller as a JSON string produced by Newtonsoft.Json.
 */
using Enterprise.DB;
using Enterprise.UseCases.Produto;
using Newtonsoft.Json;

namespace Enterprise.Fox.UseCases.Produto
{
    public class ListarProdutos
    {
        public string Executar(string codigoDescricao)
        {
            using (var dbContext = new ObterDBContext().Obter())
            {
                var produtos = new Enterprise.UseCases.Produto.ListarProdutos().Executar(new ListarProdutosInput { CodigoDescricao = codigoDescricao }, dbContext);
                return JsonConvert.SerializeObject(produtos);
            }
        }
    }
}
