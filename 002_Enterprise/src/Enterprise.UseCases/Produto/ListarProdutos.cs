/*
 * Lists products that match optional filters and returns them wrapped in a ResultadoOperacao with
 * a status and error. Executar validates the filters first. If validation fails, the pipeline's
 * message is wrapped in error E000A; otherwise _ContinuarAposValidacoes builds and runs the query,
 * and _MontarListaProdutosOutput maps the rows. The classification and supplier lookups are
 * instance fields wrapped in MemoizeOneArgument, and both the validation rules and the query step
 * call them. Any exception is turned into an error result rather than propagating.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Produto
{
    public class ListarProdutos
    {
        public ResultadoOperacao<ListarProdutosOutput> Executar(ListarProdutosInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                // A null input becomes an empty one, so it fails the "at least one filter" rule
                // instead of throwing.
                filtros ??= new ListarProdutosInput();

                var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

                // On failure, Resultado stays null and the pipeline's message replaces %mensagem
                // in the text for error E000A.
                var resultado = resultadoValidacao.DadosValidos
                            ? _ContinuarAposValidacoes(filtros, dbContext)
                            : new ResultadoOperacao<ListarProdutosOutput>
                            {
                                Resultado = null,
                                Status = StatusOperacao.ERRO,
                                Erro = new ErroSistema
                                {
                                    CodigoErro = "E000A",
                                    Mensagem = new ObterMensagemErro().Executar("E000A", parametros: new Dictionary<string, string>()
                                    {
                                        { "%mensagem", resultadoValidacao.Mensagem }
                                    })
                                }
                            };

                return resultado;
            }
            catch (Exception excecao)
            {
                // Exceptions from validation, lookups, the query or mapping all end up here as an
                // error result.
                return ObterResultadoOperacaoParaExcecao<ListarProdutosOutput>.Obter(excecao);
            }

        }
        /// <summary>
        /// Rules are added in order: at least one filter set, then the classification id exists if
        /// given, then one rule per supplier oid.
        /// </summary>
        public ResultadoValidacao<ListarProdutosInput> _ExecutarValidacoes(
            ListarProdutosInput filtros,
            EnterpriseDBContext dbContext)
        {
            var pipeline = new PipelineValidacoes<ListarProdutosInput>(filtros)
                .Adicionar(
                    input => filtros.IdClassificacao != null
                          || !string.IsNullOrWhiteSpace(filtros.CodigoDescricao)
                          || (filtros.OidsFornecedores != null && filtros.OidsFornecedores.Count > 0),
                    input => "É obrigatório informar pelo menos um dos filtros da listagem."
                )
                .Adicionar(
                    input => filtros.IdClassificacao == null
                        ? true
                        : _ObterClasseProdutoPorId((Convert.ToInt32(filtros.IdClassificacao), dbContext)) != null,
                    input => $"Classificação de produto não encontrada para ID [{filtros.IdClassificacao}] informado."
                );

            // Each oid gets its own rule, so every unknown oid has a message naming it; a repeated
            // oid adds a repeated rule.
            filtros.OidsFornecedores?.ForEach(oid =>
            {
                pipeline.Adicionar(
                        input => _ObterFornecedorPorOid((oid, dbContext)) != null,
                        input => $"Fornecedor não encontrado para o Oid [{oid}] informado."
                    );
            });

            return pipeline.Executar();
        }

        /// <summary>
        /// Finds a person with that oid who has a classification with Oid 7 or in the FORNECEDOR
        /// category. SingleOrDefault gives null when none match and throws if several do.
        /// </summary>
        private readonly Func<(int, EnterpriseDBContext), Models.Pessoa> _ObterFornecedorPorOid
            = new MemoizeOneArgument<(int oid, EnterpriseDBContext dbContext), Models.Pessoa>(input =>
{
    return (from x in input.dbContext.Pessoas
                    .Include(x => x.Classificacoes)
                    .ThenInclude(x => x.Categoria)
            where x.Oid == input.oid &&
            (
                x.Classificacoes != null &&
                x.Classificacoes.Any(c => c.Oid == 7 || c.CategoriaOid == Oid.Classificacao.FORNECEDOR)
            )
            select x).SingleOrDefault();
}).Memoize();

        /// <summary>
        /// Classification lookup by ID, null when no row has that ID.
        /// </summary>
        private readonly Func<(int, EnterpriseDBContext), ClassificacaoProduto> _ObterClasseProdutoPorId
            = new MemoizeOneArgument<(int id, EnterpriseDBContext dbContext), ClassificacaoProduto>(input =>
            {
                return (from x in input.dbContext.ClassificacoesProdutos
                        where x.ID == input.id
                        select x).SingleOrDefault();
            }).Memoize();
        private ResultadoOperacao<ListarProdutosOutput> _ContinuarAposValidacoes(
            ListarProdutosInput filtros,
            EnterpriseDBContext dbContext)
        {
            // The classification is loaded only when an id is given; validation has already
            // required that it exists.
            var classificacao = (filtros.IdClassificacao != null)
                    ? _ObterClasseProdutoPorId((Convert.ToInt32(filtros.IdClassificacao), dbContext))
                    : null;

            // Products marked NAO_DISPONIVEL_PARA_VENDA are never listed. Complemento is included
            // because the mapping reads its DescricaoLonga.
            var consulta = from x in dbContext.Produtos.Select(x => x).Include(x => x.Complemento)
                           where x.OidDisponibilidade != Oid.Categoria.NAO_DISPONIVEL_PARA_VENDA
                           select x;

            // The text matches the code as a prefix or the short description as a substring. For
            // example, "AB" keeps code "AB12" or a description "CABO". A null or empty text leaves
            // the query unfiltered.
            consulta = consulta.Where(p => !String.IsNullOrEmpty(filtros.CodigoDescricao)
                                             ? p.Codigo.StartsWith(filtros.CodigoDescricao) || p.DescricaoCurta.Contains(filtros.CodigoDescricao)
                                             : true);

            // Products are compared to the loaded entity's Classificacao value, not to the id.
            // Only ids above zero apply this filter.
            consulta = consulta.Where(p => (filtros.IdClassificacao ?? 0) > 0 ? p.ClasseProduto == classificacao!.Classificacao
                                                                              : true);

            // When supplier oids are given, only products whose OidFornecedor is in that list
            // remain.
            consulta = consulta.Where(p => filtros.OidsFornecedores != null && filtros.OidsFornecedores.Count > 0
                                                                              ? filtros.OidsFornecedores.Contains(p.OidFornecedor!.Value)
                                                                              : true);

            // Rows are sorted by Codigo and fetched from the database at this point.
            var lista = consulta.OrderBy(x => x.Codigo).ToList();

            return new ResultadoOperacao<ListarProdutosOutput>
            {
                Resultado = new ListarProdutosOutput
                {
                    Produtos = _MontarListaProdutosOutput(
                        produtos: lista,
                        dbContext: dbContext)
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }
        /// <summary>
        /// Copies each product into an output row, in the order of the list it is given; a null
        /// list yields an empty result.
        /// </summary>
        private List<ProdutosListarOutput> _MontarListaProdutosOutput(List<Models.Produto> produtos, EnterpriseDBContext dbContext)
        {
            var listaProdutos = new List<ProdutosListarOutput>();
            produtos?.ForEach(produto =>
            {
                var produtosListarOuput = new ProdutosListarOutput
                {
                    CodigoProduto = produto.Codigo,
                    ClasseProduto = produto.ClasseProduto,
                    OidFornecedor = produto.OidFornecedor,
                    DescricaoCurta = produto.DescricaoCurta,
                    DescricaoLonga = produto.Complemento.DescricaoLonga

                };
                listaProdutos.Add(produtosListarOuput);
            });
            return listaProdutos;
        }
    }
}
