/*
 * Builds a product-by-branch mix list. It checks the input, then asks the injected lookup for the
 * rows that already exist. Requested product/branch pairs the lookup did not return are filled in
 * from the product and branch tables. Rows from both sources are merged and sorted. Exceptions are
 * turned into a failed result instead of being thrown.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using System.Linq;

namespace Enterprise.UseCases.Produto
{
    public class GerarListaMixProdutosFiliais : IGerarListaMixProdutosFiliais
    {
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IBuscarDadosMixProdutosFilial buscarDadosMixProdutosFilial)
        {
            try
            {
                // When validation fails, the error built there is returned as the failure, and no
                // database or lookup call is made.
                if (!_ExecutarValidacoes(input, out var erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, buscarDadosMixProdutosFilial));
            }
            catch (System.Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            // The ?.Count > 0 checks are false for a null list as well as an empty one, so either
            // fails with its own message.
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p is not null, "Dados de entrada inválidos.")
                .Adicionar(p => p.CodigosProdutos?.Count > 0, "É necessário informar ao menos um código de produto.")
                .Adicionar(p => p.CodigosFiliais?.Count > 0, "É necessário informar ao menos uma filial.")
                .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline's message is placed into the E000A message template through the
                // %mensagem placeholder.
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new System.Collections.Generic.Dictionary<string, string> { { "%mensagem", resultadoValidacao.Mensagem } })
                };
                return false;
            }

            erroSistema = null;
            return true;
        }

        /// <summary>
        /// Every product code is paired with every branch code, so 2 products and 3 branches give 6
        /// pairs. Pairs whose product and branch codes both match an existing row are removed,
        /// which leaves only the missing combinations to build.
        /// </summary>
        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IBuscarDadosMixProdutosFilial buscarDadosMixProdutosFilial)
        {
            // Carregar dados existentes
            var existentes = _BuscarDadosMixProdutosFilial(input.CodigosProdutos, input.CodigosFiliais, dbContext, buscarDadosMixProdutosFilial);

            // Identificar produtos+filiais que não existem
            var faltando = input.CodigosProdutos
                .SelectMany(_ => input.CodigosFiliais, (p, f) => new { CodigoProduto = p, CodigoFilial = f })
                .Where(p => !existentes.Any(q => q.CodigoProduto == p.CodigoProduto && q.CodigoFilial == p.CodigoFilial))
                .ToList();

            // Carregar dados faltando
            var produtos = dbContext.Produtos
                .Where(p => faltando.Select(p => p.CodigoProduto).Contains(p.Codigo))
                .Select(p => new { p.Codigo, Referencia = p.Referencia.TrimEnd(), Descricao = p.Complemento.DescricaoLonga.TrimEnd(), ClasseProduto = p.ClasseProduto.TrimEnd(), p.OidFornecedor })
                .ToList();
            // Both queries filter on codes taken from the missing pairs only. Products and
            // branches that appear solely in existing rows are not read again.
            var filiais = dbContext.Filiais
                .Where(p => faltando.Select(p => p.CodigoFilial).Contains(p.CodigoFilial))
                .Select(p => new { p.CodigoFilial, NomeFilial = p.Nome.TrimEnd() })
                .ToList();

            // These are inner joins, so a missing pair whose product or branch has no database row
            // is dropped silently and does not appear in the output. A null supplier oid becomes
            // its type's default value.
            var dadosFaltando = faltando
                    .Join(produtos, a => a.CodigoProduto, b => b.Codigo, (a, b) => new { Faltando = a, Produto = b })
                    .Join(filiais, a => a.Faltando.CodigoFilial, b => b.CodigoFilial, (a, b) => new { a.Faltando, a.Produto, Filial = b })
                    .Select(p => new BuscarDadosMixProdutosFilial.OutputItem { CodigoProduto = p.Faltando.CodigoProduto, Referencia = p.Produto.Referencia, Descricao = p.Produto.Descricao, ClasseProduto = p.Produto.ClasseProduto, FornecedorOid = p.Produto.OidFornecedor.GetValueOrDefault(), CodigoFilial = p.Faltando.CodigoFilial, NomeFilial = p.Filial.NomeFilial }).ToList();

            // Existing and built rows are sorted together. For example, product A at branches 02
            // and 01 comes out as A/01 and then A/02, and the description only breaks ties between
            // equal product and branch codes.
            var output = new Output { Itens = existentes.Concat(dadosFaltando).OrderBy(p => p.CodigoProduto).ThenBy(p => p.CodigoFilial).ThenBy(p => p.Descricao).ToList() };

            return output;
        }

        private static System.Collections.Generic.List<BuscarDadosMixProdutosFilial.OutputItem> _BuscarDadosMixProdutosFilial(System.Collections.Generic.List<string> codigosProdutos, System.Collections.Generic.List<string> codigosFiliais, EnterpriseDBContext dbContext, IBuscarDadosMixProdutosFilial buscarDadosMixProdutosFilial)
        {
            var input = new BuscarDadosMixProdutosFilial.Input() { CodigosProdutos = codigosProdutos, CodigosFiliais = codigosFiliais };

            // The lookup's result is passed through RBang. Its Produtos list is then treated as
            // the set of rows that already exist.
            var output = buscarDadosMixProdutosFilial.Executar(input, dbContext).RBang();
            return output.Produtos;
        }

        public record Input
        {
            public System.Collections.Generic.List<string> CodigosProdutos { get; set; }
            public System.Collections.Generic.List<string> CodigosFiliais { get; set; }
        }

        public record Output
        {
            public System.Collections.Generic.List<BuscarDadosMixProdutosFilial.OutputItem> Itens { get; set; }
        }
    }
}
