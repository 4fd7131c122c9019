/*
 * Lists e-commerce products as a paged result. Executar first runs the input validations. Only
 * when they pass does it normalize paging, build a filtered and ordered query, and page it in the
 * database. It then enriches each returned product with its SKUs, ERP sale price and EAN.
 * Validation failures come back as an ERRO result with code E000A. Any exception thrown along the
 * way, including one raised while resolving an EAN, is turned into an error result by the catch in
 * Executar. The database context is passed into each method rather than stored, so the class keeps
 * no state between calls.
 */
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Models;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.ProdutoECommerce.Conversores;

namespace Enterprise.UseCases.ProdutoECommerce
{
    public class ListarProdutosECommerce
    {
        /// <summary>
        /// Entry point. It returns a ResultadoOperacao whose Resultado is null on any failure, and
        /// a SUCCESS result with a possibly empty page otherwise.
        /// </summary>
        public ResultadoOperacao<PagedResult<ProdutoECommerceOutput>> Executar(ListarProdutosECommerceInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                // The validations run before any product query, so invalid filters never reach the
                // paging step.
                var validacoes = _ExecutarValidacoes(filtros, dbContext);

                // On failure the pipeline's message is passed to ObterMensagemErro under the
                // %mensagem key, to be placed in the E000A error text.
                return validacoes.DadosValidos 
                    ? _ContinuarAposValidacoes(filtros, dbContext)
                    : new ResultadoOperacao<PagedResult<ProdutoECommerceOutput>>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar(
                                "E000A", new Dictionary<string, string>
                                {
                                    { "%mensagem", validacoes.Mensagem }
                                }
                            )                            
                        }
                    };
                
            }
            catch (Exception ex)
            {
                // This also catches exceptions thrown deep in the enrichment loop, such as a
                // failed EAN lookup or a SingleOrDefault that matches more than one row.
                return ObterResultadoOperacaoParaExcecao<PagedResult<ProdutoECommerceOutput>>.Obter(ex);
            }
        }

        /// <summary>
        /// Each check is skipped by its left-hand condition. Whenever filtros.Id is positive, the
        /// four platform checks pass without touching the platform, so a lookup by Id needs no
        /// OidPlataforma.
        /// </summary>
        public ResultadoValidacao<ListarProdutosECommerceInput> _ExecutarValidacoes(ListarProdutosECommerceInput filtros, EnterpriseDBContext dbContext)
        {
            // The platform lookup is wrapped in MemoizeNoArguments because three of the checks
            // below call the same function.
            Func<PlataformaECommerce> ObterPlataformaECommerce = new MemoizeNoArguments<PlataformaECommerce>(() =>
                dbContext.PlataformasECommerce.SingleOrDefault(x => x.Oid == filtros.OidPlataforma)).Memoize();

            // The status catalogue must be a Categoria whose parent is 39734. This lookup is only
            // reached when OidStatusCatalogo has a value above 7.
            Func<Enterprise.Models.Categoria> ObterStatusCatalogo = new MemoizeNoArguments<Enterprise.Models.Categoria>(() =>
                dbContext.Categorias.SingleOrDefault(x => x.Oid == filtros.OidStatusCatalogo.Value && x.CategoriaPaiOid == 39734)).Memoize();

            // The checks are added in order, and the first of them guards on OidPlataforma before
            // the later ones dereference the looked-up platform.
            return new PipelineValidacoes<ListarProdutosECommerceInput>(filtros)
                .Adicionar(_ =>
                    filtros.Id > 0 || filtros.OidPlataforma > 7,
                    "É obrigatório informar o OidPlataforma.")
                .Adicionar(_ =>
                    filtros.Id > 0 || ObterPlataformaECommerce() != null,
                    $"Plataforma ECommerce não encontrada para o OidPlataforma ({filtros.OidPlataforma}) informado.")    
                .Adicionar(_ =>
                    filtros.Id > 0 || !ObterPlataformaECommerce().Desativado.Value,
                    $"A Plataforma ECommerce de Oid ({filtros.OidPlataforma}) está desativada.")
                .Adicionar(_ =>
                    filtros.Id > 0 || ObterPlataformaECommerce().IntegraProdutos.Value,
                    $"A Plataforma ECommerce de Oid ({filtros.OidPlataforma}) não integra produtos.")
                .Adicionar(_ =>
                    !filtros.CodigoCatalogo.HasValue || filtros.CodigoCatalogo.Value > 0,
                    $"Código Catálogo informado é inválido ({filtros.CodigoCatalogo}).")
                .Adicionar(_ =>
                    !filtros.OidStatusCatalogo.HasValue || filtros.OidStatusCatalogo.Value <= 7 
                    || ObterStatusCatalogo() != null,
                    $"Status Catálogo não encontrado para o OidStatusCatalogo ({filtros.OidStatusCatalogo}) informado.")
                .Executar();
        }

        private ResultadoOperacao<PagedResult<ProdutoECommerceOutput>> _ContinuarAposValidacoes(ListarProdutosECommerceInput filtros, EnterpriseDBContext dbContext)
        {
            // Non-positive paging values get defaults before querying. For example, NumeroPagina 0
            // and TamanhoPagina -5 become page 1 with size 10. Note that this writes back into the
            // caller's filtros object.
            filtros.NumeroPagina = filtros.NumeroPagina > 0 ? filtros.NumeroPagina : 1;
            filtros.TamanhoPagina = filtros.TamanhoPagina > 0 ? filtros.TamanhoPagina : 10;

            var dadosProdutosECommerce = _ObterDadosPaginadosNoBanco(filtros, dbContext);

            var resultado = new ResultadoOperacao<PagedResult<ProdutoECommerceOutput>>
            {
                Resultado = new PagedResult<ProdutoECommerceOutput>
                {
                    ActualPage = dadosProdutosECommerce.ActualPage,
                    PageCount = dadosProdutosECommerce.PageCount,
                    PageSize = dadosProdutosECommerce.PageSize,
                    RowsCount = dadosProdutosECommerce.RowsCount,
                    Entities = (dadosProdutosECommerce.Entities != null && dadosProdutosECommerce.Entities.Count > 0)
                        ? _MontarListaProdutoECommerceOutput(dadosProdutosECommerce.Entities.ToList(), dbContext)
                        : new List<ProdutoECommerceOutput>()
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };

            return resultado;
        }

        private List<ProdutoECommerceOutput> _MontarListaProdutoECommerceOutput(List<Models.ProdutoECommerce> produtosECommerce, EnterpriseDBContext dbContext)
        {
            // The database time is read once and stamped on every product, so all items in one
            // response share the same DataHoraConsulta.
            var dataHoraBancoDeDados = new ObterDataHoraBD().Executar(dbContext);

            var listaProdutoECommerceOutput = new List<ProdutoECommerceOutput>();

            produtosECommerce.ForEach(produtoECommerce =>
            {
                // CaracteristicaVariacaoUm is reloaded by its Id only for products with variation,
                // and cleared to null otherwise, before conversion.
                produtoECommerce.CaracteristicaVariacaoUm = produtoECommerce.PossuiVariacao
                    ? dbContext.CaracteristicasECommerce.SingleOrDefault(c => c.Id == produtoECommerce.IdCaracteristicaVariacaoUm)
                    : null;

                // The SKUs are queried separately for each product and handed to the converter
                // along with the product.
                var listaSku = dbContext
                    .SkusProdutosECommerce.Where(x => x.ProdutoECommerceId == produtoECommerce.Id)
                    .ToList();

                var produtoECommerceOutput = new ConversorProdutoECommerceOutput().Converter(produtoECommerce, listaSku);
                produtoECommerceOutput.DataHoraConsulta = dataHoraBancoDeDados;

                // The sale price comes from the ERP product matched by code. It is 0 when there is
                // no ERP code or no matching product.
                if (!string.IsNullOrWhiteSpace(produtoECommerceOutput.CodigoProdutoErp))
                {
                    var produtoERP = dbContext.Produtos.SingleOrDefault(x => x.Codigo == produtoECommerceOutput.CodigoProdutoErp);
                    produtoECommerceOutput.PrecoVenda = produtoERP != null ? produtoERP.PrecoVenda : (decimal)0.0;
                }
                else
                {
                    produtoECommerceOutput.PrecoVenda = (decimal)0.0;
                }

                // The EAN comes first from the product's SKU. Only when that is blank does the
                // code fall back to the ERP product's EAN.
                if (!string.IsNullOrWhiteSpace(produtoECommerce.SkuProdutoECommerce?.CodigoEan))
                {
                    produtoECommerceOutput.Ean = produtoECommerce.SkuProdutoECommerce.CodigoEan;
                }
                else
                {
                    if (!string.IsNullOrWhiteSpace(produtoECommerceOutput.CodigoProdutoErp))
                    {
                        var resultadoObterEan = new Enterprise.UseCases.Produto.ObterEanProduto()
                            .Executar(produtoECommerceOutput.CodigoProdutoErp, dbContext);

                        if (resultadoObterEan.Status == StatusOperacao.SUCESSO)
                        {
                            produtoECommerceOutput.Ean = resultadoObterEan.Resultado;
                        }
                        else
                        {
                            // Throwing here aborts the whole listing, not just this product;
                            // Executar's catch converts it into an error result.
                            throw new Exception($"Erro ao obter EAN: {resultadoObterEan.Erro.CodigoErro} - {resultadoObterEan.Erro.Mensagem}");
                        }
                    }
                    else
                    {
                        // With no EAN on the SKU and no ERP code, the output gets an empty string
                        // rather than null.
                        produtoECommerceOutput.Ean = string.Empty;
                    }
                }

                listaProdutoECommerceOutput.Add(produtoECommerceOutput);
            });

            return listaProdutoECommerceOutput;
        }

        /// <summary>
        /// The navigations are loaded eagerly so the converter can read brand, SKU, categories,
        /// department, platform and variations without further queries.
        /// </summary>
        private PagedResult<Models.ProdutoECommerce> _ObterDadosPaginadosNoBanco(ListarProdutosECommerceInput filtros, EnterpriseDBContext dbContext)
        {
            var query = dbContext.ProdutosECommerce
                .Select(x => x)
                .Include(x => x.MarcaECommerce)
                .Include(x => x.SkuProdutoECommerce)
                .Include(x => x.CategoriasProdutoECommerce).ThenInclude(x => x.CategoriaECommerce)
                .Include(x => x.SubCategoriaECommerce)
                .Include(x => x.DepartamentoECommerce)
                .Include(x => x.PlataformaECommerce)
                .Include(x => x.CaracteristicaVariacaoUm)
                .Include(x => x.CaracteristicaVariacaoDois)
                .Where(x => x.Id > 0);

            // Each optional filter narrows the query only when its input is present. Absent inputs
            // leave the query unchanged, so an empty filter set lists every product with a
            // positive Id.
            query = (filtros.Id > 0) ? query.Where(x => x.Id == filtros.Id) : query;
            query = (filtros.OidPlataforma.GetValueOrDefault() > 0) ? query.Where(x => x.PlataformaECommerceOid == filtros.OidPlataforma) : query;
            query = (filtros.IdProdutoIntegrador != null) ? query.Where(x => x.Codigo == filtros.IdProdutoIntegrador) : query;
            query = (filtros.Id != null) ? query.Where(x => x.Id == filtros.Id) : query;
            query = (!string.IsNullOrWhiteSpace(filtros.CodigoProdutoErp)) ? query.Where(x => x.SkuProdutoECommerce.CodigoProduto == filtros.CodigoProdutoErp) : query;
            query = (!string.IsNullOrWhiteSpace(filtros.Referencia)) ? query.Where(x => x.Referencia == filtros.Referencia) : query;
            // Only the date part of DataAtualizacaoCadastro is compared. For example, a filter
            // date at any time on a given day matches products updated from that day on.
            query = (filtros.DataAtualizacao != null) ? query.Where(x => x.DataAtualizacaoCadastro.Value.Date >= filtros.DataAtualizacao) : query;

            // A null ConsiderarDesativados defaults to true, meaning deactivated products are
            // included unless false is passed explicitly.
            query = filtros.ConsiderarDesativados.GetValueOrDefault(true) ? query : query.Where(x => (!x.Desativado.GetValueOrDefault()));
            // These tri-state filters work the same way: null applies no filter, true keeps
            // matching rows, false keeps non-matching ones. A null IntegradoSite counts as false
            // when filtering.
            query = (filtros.BuscarAtualizacaoIntegrador == null) ? query : filtros.BuscarAtualizacaoIntegrador.Value ? query.Where(x => x.BuscarAtualizacaoIntegrador) : query.Where(x => !x.BuscarAtualizacaoIntegrador);
            query = (filtros.IntegradoSite == null) ? query : filtros.IntegradoSite.Value ? query.Where(x => x.IntegradoSite.GetValueOrDefault()) : query.Where(x => !x.IntegradoSite.GetValueOrDefault());
            query = (filtros.PossuiVariacao == null) ? query : filtros.PossuiVariacao.Value ? query.Where(x => x.PossuiVariacao) : query.Where(x => !x.PossuiVariacao);
            // The status filter applies only above 7, the same threshold the validation uses for
            // looking up the status catalogue.
            query = filtros.OidStatusCatalogo.GetValueOrDefault() > 7 ? query.Where(x => x.OidStatusCatalogo == filtros.OidStatusCatalogo.Value) : query;
            query = (filtros.CodigoCatalogo.GetValueOrDefault() > 0) ? query.Where(x => x.CodigoCatalogo == filtros.CodigoCatalogo.Value) : query;

            // Ordering by Id gives pages a fixed sequence, so consecutive page numbers neither
            // repeat nor skip rows.
            query = query.OrderBy(x => x.Id);

            return query.GetPaged(filtros.NumeroPagina, filtros.TamanhoPagina);
        }
    }
}
