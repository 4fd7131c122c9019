/*
 * Lists one page of a branch's inventory collector entries and enriches each with product,
 * supplier, packaging, alternate-reference and minimum-sale data. Executar first validates that
 * the branch exists, then _ContinuarAposValidacoes fetches the page through
 * _ObterDadosPaginadosNoBanco and, when rows come back, _MontarListaProdutosInventariadosOutput
 * maps each row through _processarProduto. A failed validation becomes an E000A error result, and
 * any exception thrown along the way is turned into a result by ObterResultadoOperacaoParaExcecao.
 * For each row, the product is read first on the caller's context, and the remaining lookups run
 * concurrently on fresh contexts.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Enterprise.DB;
using Enterprise.DB.Utils;
using Enterprise.Logging;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Produto
{
    public class ListarProdutosInventariados
    {
        /// <summary>
        /// Never lets an exception escape. Exceptions from the synchronous .Result waits in the
        /// mapping step are also caught here and returned as a result instead of being thrown.
        /// </summary>
        public ResultadoOperacao<PagedResult<ProdutoInventariadoOutput>> Executar(ListarProdutosInventariadosInput filtros, EnterpriseDBContext dbContext)
        {
            try
            {
                ResultadoValidacao<ListarProdutosInventariadosInput> resultado = _ExecutarValidacoes(filtros, dbContext);
                if (resultado.DadosValidos)
                {
                    return _ContinuarAposValidacoes(filtros, dbContext);
                }
                
                // The validation message is inserted into the "%mensagem" placeholder of the E000A
                // template, and the error result reuses the same code.
                var mensagemErro = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                {
                    {"%mensagem", resultado.Mensagem}
                });
                
                return new ResultadoOperacao<PagedResult<ProdutoInventariadoOutput>>
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema{ CodigoErro = "E000A", Mensagem = mensagemErro }
                };
            }
            catch (System.Exception e)
            {
                return ObterResultadoOperacaoParaExcecao<PagedResult<ProdutoInventariadoOutput>>.Obter(e);
            }
        }

        /// <summary>
        /// Public, so the branch check can be run without listing anything. The pipeline holds a
        /// single rule: the input's CodigoFilial must match a registered branch.
        /// </summary>
        public ResultadoValidacao<ListarProdutosInventariadosInput> _ExecutarValidacoes(ListarProdutosInventariadosInput filtros, EnterpriseDBContext dbContext)
        {
            // Wrapped in MemoizeNoArguments so further rules calling ObterFilial can reuse the
            // first lookup. SingleOrDefault throws if more than one branch shares the code, and
            // that exception reaches the catch in Executar.
            Func<Models.Filial> ObterFilial = new MemoizeNoArguments<Models.Filial>(new Func<Models.Filial>(() => dbContext.Filiais.SingleOrDefault(x => x.CodigoFilial == filtros.CodigoFilial))).Memoize();

            return new PipelineValidacoes<ListarProdutosInventariadosInput>(filtros)
                .Adicionar(_ => ObterFilial() != null, "Deve ser informada uma filial previamente cadastrada")              
                .Executar();
        }

        /// <summary>
        /// Builds the output for a single collector row. Only the fields taken from
        /// produtoInvetariado itself (quantity, lot, internal lot) come straight from the row.
        /// </summary>
        private async Task<ProdutoInventariadoOutput> _processarProduto(InventarioColetor produtoInvetariado,
        EnterpriseDBContext dbContext)
        {
            // An EF Core DbContext does not allow concurrent operations, so each of the five
            // asynchronous queries below gets its own context. All of them are disposed when the
            // method returns, which is after WhenAll.
            using var dbPessoa = dbContext.ObterNovo();
            using var dbContextFilial = dbContext.ObterNovo();
            using var dbContextBarras = dbContext.ObterNovo();
            using var dbContextReferencias = dbContext.ObterNovo();
            using var dbContextFilialEstoqueVendaMinima = dbContext.ObterNovo();

            // Runs synchronously on the caller's context and must finish first, because the
            // supplier and stock queries below are built from its OidFornecedor and Codigo.
            var produto = dbContext.Produtos.Include(x => x.Complemento).Where(x => x.Codigo == produtoInvetariado.CodigoProduto).Select(x => new
                    {
                        x.Codigo,
                        x.DigitoVerificador,
                        x.DescricaoCurta,
                        Complemento = new{ 
                            x.Complemento.CodigoProdutoNoFabricante,
                            x.Complemento.DescricaoLonga,
                            x.Complemento.DigitarQuantidadeItensNoCaixa,
                            x.Complemento.BoqueiaCodigoBarrasCaixa,
                            x.Complemento.VendaMinima,
                        },
                        x.Referencia,
                        x.OidFornecedor
                    }).FirstOrDefault();

            // Started but not awaited here. Its result is read only after Task.WhenAll.
            var razaoSocialForncedor = dbPessoa.Pessoas.Where( x => x.Oid == produto.OidFornecedor).Select( x=> x.RazaoSocial).FirstOrDefaultAsync();

            var filial = dbContextFilial.Filiais.Where( x => x.CodigoFilial == produtoInvetariado.CodigoFilial).Select( x=> new {x.Oid, x.CodigoFilial}).FirstOrDefaultAsync();
                        
            var embalagens = dbContextBarras.VolumesProdutos.Where( x => x.CodigoProduto == produtoInvetariado.CodigoProduto).Select( x=> new EmbalagemOutput{
                CodigoDeBarras = x.Identificacao,
                CodigoProduto = x.CodigoProduto,
                Quantidade = x.QuantidadeVolume,
            }).ToListAsync();

            var outrasReferencias = dbContextReferencias.ReferenciasDeProdutos.Where( x => x.CodigoProduto == produtoInvetariado.CodigoProduto).Select( x=> new OutrasReferenciasProdutoOutput{
                CodigoDeBarras = x.Referencia,
            }).ToListAsync();

            // The branch's stock row for this product supplies the branch-level minimum, and the
            // product's complement supplies the fallback minimum used below.
            var filialEstoqueVendaMinima = dbContextFilialEstoqueVendaMinima.ItensFiliaisEstoque.Include(x => x.Produto)
                .ThenInclude(x => x.Complemento)
                .Where( x => x.CodigoProduto == produto.Codigo && x.CodigoFilial == produtoInvetariado.CodigoFilial)
                .Select( x=> new { 
                    x.VendaMinima, 
                    ProdutoVendaMinima = x.Produto.Complemento.VendaMinima 
                })
                .FirstOrDefaultAsync();

            // After this point every task has completed, so the .Result reads below do not block.
            await Task.WhenAll(razaoSocialForncedor, filial,embalagens, outrasReferencias, filialEstoqueVendaMinima);

            string razaoSocialFornecedor = razaoSocialForncedor.Result;
            var filialReseult = filial.Result;
            var embalagensResult = embalagens.Result;
            var outrasReferenciasResult = outrasReferencias.Result;
            var filialEstoqueVendaMinimaResult = filialEstoqueVendaMinima.Result;

            return new ProdutoInventariadoOutput
            {
                OidFilial = filialReseult.Oid,
                CodigoFilial = filialReseult.CodigoFilial,
                CodigoProduto = produto.Codigo,
                DigitoVerificador = produto.DigitoVerificador,
                CodigoFabricante = produto.Complemento.CodigoProdutoNoFabricante,
                DescricaoProduto = produto.DescricaoCurta,
                DescricaoProdutoLonga = produto.Complemento.DescricaoLonga,
                ReferenciaProduto = produto.Referencia,
                QuantidadeContada = produtoInvetariado.Quantidade ?? 0,
                Lote = produtoInvetariado.Lote,
                LoteInterno = produtoInvetariado.LoteInterno,
                DigitarQuantidadeItensNoCaixa = (int) produto.Complemento.DigitarQuantidadeItensNoCaixa,
                BloquearDigitacaoCodigoBarrasNoCaixa = produto.Complemento.BoqueiaCodigoBarrasCaixa,
                RazaoSocialFornecedor = razaoSocialFornecedor,
                Embalagens = embalagensResult,
                OutrasReferencias = outrasReferenciasResult,
                QuantidadeMinimaVenda = filialEstoqueVendaMinimaResult?.VendaMinima > 0 ? filialEstoqueVendaMinimaResult.VendaMinima.Value : filialEstoqueVendaMinimaResult?.ProdutoVendaMinima ?? 0
            };
        }

        /// <summary>
        /// Rows are processed one at a time in page order, because each call blocks on .Result
        /// before the next starts. Concurrency exists only inside a single row. The total elapsed
        /// time is logged at debug level.
        /// </summary>
        private List<ProdutoInventariadoOutput> _MontarListaProdutosInventariadosOutput(List<InventarioColetor> produtosInventariados, EnterpriseDBContext dbContext)
        {
            var log = new Log("_MontarListaProdutosInventariadosOutput");
            Stopwatch stopWatch = new();
            stopWatch.Reset();
            stopWatch.Start();

            List<ProdutoInventariadoOutput> listaProdutosInventariados = new();

            produtosInventariados.ForEach(produtoInvetariado => {
                listaProdutosInventariados.Add(_processarProduto(produtoInvetariado, dbContext).Result);
            });

            stopWatch.Stop();
            log.Debug("Tempo de execução: " + _GetTempoExecucao(stopWatch.Elapsed));

            return listaProdutosInventariados;
        }

        private ResultadoOperacao<PagedResult<ProdutoInventariadoOutput>> _ContinuarAposValidacoes(ListarProdutosInventariadosInput filtros, EnterpriseDBContext dbContext)
        {
            var dados = _ObterDadosPaginadosNoBanco(filtros, dbContext);
            
            var resultado = new ResultadoOperacao<PagedResult<ProdutoInventariadoOutput>>
            {
                Resultado = new PagedResult<ProdutoInventariadoOutput>
                {
                    ActualPage = dados.ActualPage,
                    PageCount = dados.PageCount,
                    PageSize = dados.PageSize,
                    RowsCount = dados.RowsCount,
                    Entities = dados.Entities != null && dados.Entities.Count > 0 ? _MontarListaProdutosInventariadosOutput(dados.Entities.ToList(), dbContext) : new List<ProdutoInventariadoOutput>()
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };

            return resultado;
        }

        /// <summary>
        /// Formats the time as hours:minutes:seconds.hundredths, with any days part dropped. For
        /// example, 1.234 s becomes "00:00:01.23".
        /// </summary>
        private static string _GetTempoExecucao(TimeSpan ts)
        {
            return String.Format("{0:00}:{1:00}:{2:00}.{3:00}",
            ts.Hours, ts.Minutes, ts.Seconds,
            ts.Milliseconds / 10);
        }

        public PagedResult<InventarioColetor> _ObterDadosPaginadosNoBanco(ListarProdutosInventariadosInput filtros, EnterpriseDBContext dbContext)
        {
            // A missing or non-positive page number becomes 1, and likewise the page size becomes
            // 10. For example, NumeroPagina 0 with TamanhoPagina null gives page 1 of size 10.
            var numeroPagina = filtros.NumeroPagina.HasValue ? filtros.NumeroPagina.Value > 0 ? filtros.NumeroPagina.Value : 1 : 1;
            var tamanhoPagina = filtros.TamanhoPagina.HasValue ? filtros.TamanhoPagina.Value > 0  ? filtros.TamanhoPagina.Value : 10 : 10;

            // Keeps only rows for the requested branch that have been sent (DataHoraEnvio set) and
            // whose count is still open. The product and lot filters apply only when those inputs
            // are non-blank; otherwise the condition reduces to true.
            IQueryable<InventarioColetor> query = dbContext.InventariosColetores
                .Where(x => x.DataHoraEnvio != null && x.ContagemEncerrada == false && x.CodigoFilial == filtros.CodigoFilial)
                .Where(x => !string.IsNullOrWhiteSpace(filtros.CodigoProduto) ? x.CodigoProduto == filtros.CodigoProduto : true)
                .Where(x => !string.IsNullOrWhiteSpace(filtros.Lote) ? x.Lote == filtros.Lote : true);

            // ProdutosContados keeps rows with a positive quantity, ProdutosNaoContados keeps rows
            // with quantity 0, and any other value applies no filter. The normalized page number
            // and size are then passed to GetPaged.
            return query.Where(x => filtros.FiltroContados == FiltroContados.ProdutosContados ? x.Quantidade > 0 : filtros.FiltroContados == FiltroContados.ProdutosNaoContados ? x.Quantidade == 0 : true).GetPaged(numeroPagina, tamanhoPagina);
        }
    }
}
