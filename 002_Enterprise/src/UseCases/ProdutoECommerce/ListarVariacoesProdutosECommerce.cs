/*
 * Lists e-commerce product SKUs that have variations, filtered and paged, as output records
 * stamped with the database time and an EAN. Executar first runs the validation pipeline on the
 * filters, and a failure becomes an E000A error whose message embeds the pipeline's text. On
 * success, page defaults are applied, an ordered Entity Framework query is built and paged, and
 * each SKU on the page is converted and given its EAN. The input object is changed along the way,
 * since page number and size are written back into it.
 */
using System.Linq.Expressions;
using Enterprise.DB;
using Microsoft.EntityFrameworkCore;
using Enterprise.DB.Utils;
using Enterprise.Models;
using Enterprise.Oids;
using Enterprise.UseCases.Empresa;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Produto;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.Validacoes;
using Enterprise.Utils;
using Enterprise.UseCases.ProdutoECommerce.Conversores;

namespace Enterprise.UseCases.ProdutoECommerce
{
    using Categoria = Enterprise.Models.Categoria;
    public class ListarVariacoesProdutosECommerce
    {
        public ResultadoOperacao<PagedResult<VariacaoProdutoECommerceCompletoOutput>> Executar(ListarVariacoesProdutosECommerceInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                var resultadoValidacao = _ExecutarValidacoes(filtros, dbContext);

                filtros ??= new ListarVariacoesProdutosECommerceInput();

                var resultado = (resultadoValidacao.DadosValidos) switch
                {
                    true => _ContinuarAposValidacoes(filtros, dbContext),
                    false => new ResultadoOperacao<PagedResult<VariacaoProdutoECommerceCompletoOutput>>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>()
                            {
                                { "%mensagem", resultadoValidacao.Mensagem }
                            })
                        }
                    }
                };

                return resultado;
            }
            catch (Exception excecao)
            {
                // Exceptions end here and become an error result instead of propagating, including
                // the one raised when an EAN lookup fails.
                return ObterResultadoOperacaoParaExcecao<PagedResult<VariacaoProdutoECommerceCompletoOutput>>.Obter(excecao);
            }
        }

        #region PRIVADOS

        /// <summary>
        /// Checks five things: a platform Oid above 7 is given and exists, a given ERP product code
        /// exists, a given catalog code is positive, and a given status Oid above 7 names a child
        /// of the STATUS_INTEGRACAO_CATALOGO_MU category; the returned DadosValidos and Mensagem
        /// decide Executar's branch.
        /// </summary>
        public ResultadoValidacao<ListarVariacoesProdutosECommerceInput> _ExecutarValidacoes(ListarVariacoesProdutosECommerceInput filtros, EnterpriseDBContext dbContext)
        {
            // The platform query sits inside a Func, so it runs only when a rule invokes it, not
            // when this line executes.
            Func<PlataformaECommerce> ObterPlataformaECommerce = new MemoizeNoArguments<PlataformaECommerce>(() =>
                dbContext.PlataformasECommerce.Where(x => x.Oid == filtros.OidPlataforma).SingleOrDefault()).Memoize();

            // This lookup reads OidStatusCatalogo.Value, so it may only be invoked when the status
            // Oid has a value, which the status rule ensures before calling it.
            Func<Categoria> ObterStatusCatalogo = new MemoizeNoArguments<Categoria>(() =>
                dbContext.Categorias.Where(x => x.Oid == filtros.OidStatusCatalogo.Value && x.CategoriaPaiOid == Oid.Categoria.STATUS_INTEGRACAO_CATALOGO_MU).SingleOrDefault()).Memoize();

            // Unlike the deferred lookups, the product existence check runs immediately, and only
            // when an ERP code is given; null here means no code was supplied, which the product
            // rule accepts.
            var resultadoConsultaValidacaoProduto = !string.IsNullOrEmpty(filtros.CodigoProdutoErp) ? new ValidarExistenciaProduto().Executar(filtros.CodigoProdutoErp, dbContext) : null;

            var resultadoValidacao = new PipelineValidacoes<ListarVariacoesProdutosECommerceInput>(filtros)
                .Adicionar(_ => filtros.OidPlataforma.GetValueOrDefault() > 7, "É obrigatório informar o OidPlataforma.")
                .Adicionar(_ => ObterPlataformaECommerce() != null, $"Plataforma e-Commerce não encontrada para o OidPlataforma ({filtros.OidPlataforma}) informado.")
                .Adicionar(_ => resultadoConsultaValidacaoProduto == null || (resultadoConsultaValidacaoProduto != null && resultadoConsultaValidacaoProduto.Status == StatusOperacao.SUCESSO && resultadoConsultaValidacaoProduto.Resultado), "Produto não encontrado para o código (" + filtros.CodigoProdutoErp + ") informado.")
                .Adicionar(_ => !filtros.CodigoCatalogo.HasValue || filtros.CodigoCatalogo.Value > 0, $"Código Catálogo informado é inválido ({filtros.CodigoCatalogo}).")
                .Adicionar(_ => filtros.OidStatusCatalogo.HasValue ? filtros.OidStatusCatalogo.Value <= 7 || ObterStatusCatalogo() != null : true, $"Status Catálogo não encontrado para o OidStatusCatalogo ({filtros.OidStatusCatalogo}) informado.")
                .Executar();

            return resultadoValidacao;
        }

        private ResultadoOperacao<PagedResult<VariacaoProdutoECommerceCompletoOutput>> _ContinuarAposValidacoes(ListarVariacoesProdutosECommerceInput filtros, EnterpriseDBContext dbContext)
        {
            // Non-positive page values fall back to defaults and are written into the input:
            // NumeroPagina 0 becomes 1, TamanhoPagina -5 becomes 10.
            filtros.NumeroPagina = filtros.NumeroPagina > 0 ? filtros.NumeroPagina : 1;
            filtros.TamanhoPagina = filtros.TamanhoPagina > 0 ? filtros.TamanhoPagina : 10;

            var skusProdutosECommercePaginados = _ObterDadosPaginadosNoBanco(filtros, dbContext);

            // Paging metadata is copied unchanged from the query result; only the entities are
            // converted, and a null or empty page yields an empty list rather than null.
            return new ResultadoOperacao<PagedResult<VariacaoProdutoECommerceCompletoOutput>>
            {
                Resultado = new PagedResult<VariacaoProdutoECommerceCompletoOutput>()
                {
                    ActualPage = skusProdutosECommercePaginados.ActualPage,
                    PageCount = skusProdutosECommercePaginados.PageCount,
                    PageSize = skusProdutosECommercePaginados.PageSize,
                    RowsCount = skusProdutosECommercePaginados.RowsCount,
                    Entities = ( skusProdutosECommercePaginados.Entities != null && skusProdutosECommercePaginados.Entities.Count > 0 ) ? _MontarListaSkuProdutoECommerceOutput(skusProdutosECommercePaginados.Entities.ToList(), dbContext): new List<VariacaoProdutoECommerceCompletoOutput>()
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Converts each SKU in page order; the database time is read once and the same value is
        /// stamped on every item.
        /// </summary>
        private List<VariacaoProdutoECommerceCompletoOutput> _MontarListaSkuProdutoECommerceOutput(List<SkuProdutoECommerce> skusProdutosECommerce, EnterpriseDBContext dbContext)
        {
            var dataHoraBancoDeDados = new ObterDataHoraBD().Executar(dbContext);
            List<VariacaoProdutoECommerceCompletoOutput> listaSkuProdutoECommerceOutput = new List<VariacaoProdutoECommerceCompletoOutput>();
            skusProdutosECommerce.ForEach(skuProdutoECommerce =>
            {                
                var skuProdutoEcommerceOutput = new ConversorSkuProdutoECommerceOutput().Converter(skuProdutoECommerce);
                skuProdutoEcommerceOutput.DataHoraConsulta = dataHoraBancoDeDados;
                // EAN precedence: the SKU's own code, then a lookup by the converted product code,
                // then an empty string.
                if (!string.IsNullOrWhiteSpace(skuProdutoECommerce.CodigoEan))
                {
                    skuProdutoEcommerceOutput.Ean = skuProdutoECommerce.CodigoEan;
                }
                else if (!string.IsNullOrWhiteSpace(skuProdutoEcommerceOutput.CodigoProduto))
                {
                    var retornoObterEan = new ObterEanProduto().Executar(skuProdutoEcommerceOutput.CodigoProduto, dbContext);
                    if (retornoObterEan.Status == StatusOperacao.SUCESSO)
                    {
                        skuProdutoEcommerceOutput.Ean = retornoObterEan.Resultado;
                    }
                    else
                    {
                        var mensagemErro = $"Erro ao obter EAN: {retornoObterEan.Erro.CodigoErro} - {retornoObterEan.Erro.Mensagem}";
                        // A failed lookup aborts the whole page: the exception reaches Executar's
                        // catch, so no partial list is returned.
                        throw new Exception(mensagemErro);
                    }
                }
                else
                {
                    skuProdutoEcommerceOutput.Ean = string.Empty;
                }
                listaSkuProdutoECommerceOutput.Add(skuProdutoEcommerceOutput);
            });
            return listaSkuProdutoECommerceOutput;
        }

        /// <summary>
        /// Starts from SKUs whose ProdutoSemVariacao is false, eagerly loading the product's two
        /// variation characteristics and the platform, then narrows with each filter that is set;
        /// unset filters leave the query unchanged.
        /// </summary>
        private PagedResult<SkuProdutoECommerce> _ObterDadosPaginadosNoBanco(ListarVariacoesProdutosECommerceInput filtros, EnterpriseDBContext dbContext)
        {
            var queryProdutoComVariacoes = dbContext.SkusProdutosECommerce
                .Select(x => x)
                .Include(x => x.ProdutoECommerce).ThenInclude(x => x.CaracteristicaVariacaoUm)
                .Include(x => x.ProdutoECommerce).ThenInclude(x => x.CaracteristicaVariacaoDois)
                .Include(x => x.PlataformaECommerce)
                .Where(x => x.ProdutoSemVariacao == false);

            queryProdutoComVariacoes = filtros.OidPlataforma.GetValueOrDefault() > 0 ? queryProdutoComVariacoes.Where(x => x.PlataformaECommerceOid == filtros.OidPlataforma.Value) : queryProdutoComVariacoes;
            queryProdutoComVariacoes = !string.IsNullOrEmpty(filtros.CodigoProdutoErp) ? queryProdutoComVariacoes.Where(x => x.CodigoProduto == filtros.CodigoProdutoErp) : queryProdutoComVariacoes;
            queryProdutoComVariacoes = !string.IsNullOrEmpty(filtros.Referencia) ? queryProdutoComVariacoes.Where(x => x.Referencia == filtros.Referencia) : queryProdutoComVariacoes;
            // Status filtering applies only above 7, matching the validation that skips the lookup
            // at or below that value.
            queryProdutoComVariacoes = filtros.OidStatusCatalogo.GetValueOrDefault() > 7 ? queryProdutoComVariacoes.Where(x => x.OidStatusCatalogo == filtros.OidStatusCatalogo.Value) : queryProdutoComVariacoes;
            queryProdutoComVariacoes = filtros.CodigoCatalogo.GetValueOrDefault() > 0 ? queryProdutoComVariacoes.Where(x => x.CodigoCatalogo == filtros.CodigoCatalogo.Value) : queryProdutoComVariacoes;
            // A null ConsiderarDesativados counts as true and keeps deactivated SKUs; only an
            // explicit false drops them, treating a null Desativado as active.
            queryProdutoComVariacoes = (filtros.ConsiderarDesativados.GetValueOrDefault(true)) ? queryProdutoComVariacoes : queryProdutoComVariacoes.Where(x => !(x.Desativado ?? false));
            // Three-way filter: a null IntegradoSite ignores the flag, true keeps SKUs flagged
            // true, and false keeps SKUs flagged false or null.
            queryProdutoComVariacoes = !filtros.IntegradoSite.HasValue ? queryProdutoComVariacoes :  (filtros.IntegradoSite.Value) ? queryProdutoComVariacoes.Where(x => x.IntegradoSite ?? false) : queryProdutoComVariacoes.Where(x => !(x.IntegradoSite ?? false));

            // Ordering by Id gives paging a fixed order, so the same page number returns the same
            // rows when the data is unchanged.
            queryProdutoComVariacoes = queryProdutoComVariacoes.OrderBy(x => x.Id);
            var resultadoPaginado = queryProdutoComVariacoes.GetPaged(filtros.NumeroPagina, filtros.TamanhoPagina);

            return resultadoPaginado;
        }

        #endregion
    }
}
