/*
 * Deletes a product and its dependent records inside one transaction. Executar opens the
 * transaction and runs a validation pipeline that refuses the deletion when the product is locked,
 * missing, has stock, has movements, similar products, extra supplier links, e-commerce SKUs or
 * purchasing-system usage. Only if every check passes does _ContinuarAposValidacoes take an
 * exclusivity lock, delete the child rows, the product, its complement, unique key, insumo and
 * price-survey data, write an operation log and release the lock. Product and user lookups go
 * through function fields built with MemoizeOneArgument, keyed by a tuple of the code or oid and
 * the same dbContext.
 */
using Enterprise.DB.TransactionContext;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Produto.Utils;

namespace Enterprise.UseCases.Produto
{
    public class DeletarProduto
    {
        /// <summary>
        /// Returns a result in every case: a validation failure becomes an ERRO result, and an
        /// exception becomes whatever ObterResultadoOperacaoParaExcecao builds, after a rollback.
        /// </summary>
        public ResultadoOperacao<GenericDeletarOutput> Executar(DeletarProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction opens before validation, so the checks and the deletions all run
                // after BeginTransaction on the same dbContext.
                transactionContext.BeginTransaction(dbContext);

                var resultadoValidacoes = _ExecutarValidacoes(dados, dbContext);

                ResultadoOperacao<GenericDeletarOutput> resultadoExecucao;

                if (resultadoValidacoes.DadosValidos)
                {
                    resultadoExecucao = _ContinuarAposValidacoes(dados, dbContext, transactionContext);
                }
                else
                {
                    // The validation message is placed into the E000A template through the
                    // %mensagem placeholder, and Resultado stays null.
                    resultadoExecucao = new ResultadoOperacao<GenericDeletarOutput>();
                    resultadoExecucao.Resultado = null;
                    resultadoExecucao.Status = StatusOperacao.ERRO;
                    resultadoExecucao.Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> {
                            { "%mensagem", resultadoValidacoes.Mensagem }
                        })
                    };
                }

                // Commit is reached on both branches, so a failed validation also ends with a
                // commit rather than a rollback.
                transactionContext.Commit();
                return resultadoExecucao;
            }
            catch (Exception ex)
            {
                // This undoes every SaveChanges issued after BeginTransaction. That includes the
                // deletions, which are saved one row at a time, and the exclusivity lock if it was
                // already taken.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<GenericDeletarOutput>.Obter(ex);
            }
        }

        /// <summary>
        /// Each Adicionar pairs a predicate that is true when deletion is allowed with its failure
        /// message. The first two messages are built by lambdas and the rest are fixed strings. The
        /// lock check is registered before the existence check, and the later checks look up rows
        /// by the same product code.
        /// </summary>
        public ResultadoValidacao<DeletarProdutoInput> _ExecutarValidacoes(DeletarProdutoInput dados, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<DeletarProdutoInput>(dados)
                .Adicionar(_ => new ControleDeExclusividadeProduto().VerificarControleExclusividade(dados.CodigoProduto, dbContext),
                           _ => $"Produto [{dados.CodigoProduto}] está em uso.")
                .Adicionar(_ => _ObterProduto((dados.CodigoProduto, dbContext)) != null,
                           _ => $"Produto [{dados.CodigoProduto}] não encontrado.")
                .Adicionar(_ => _ValidarQuantidadeEmEstoque(dados.CodigoProduto, dbContext),
                           $"Para excluir este produto não deve existir quantidade em estoque.")
                .Adicionar(_ => _ValidarMovimentacao(dados.CodigoProduto, dbContext),
                           $"Para excluir este produto não deve existir movimentação para ele.")
                .Adicionar(_ => _ValidarProdutoSimilar(dados.CodigoProduto, dbContext),
                           $"Para excluir este produto não deve existir produto similar associado.")
                .Adicionar(_ => _ValidarProdutoFornecedor(dados.CodigoProduto, dbContext),
                           $"Para excluir este produto não deve existir relacionamento produto/fornecedor.")
                .Adicionar(_ => _ValidarIntegracaoComEcommerce(dados.CodigoProduto, dbContext),
                           $"Para excluir este produto não deve existir integração com e-commerce.")
                .Adicionar(_ => _ValidarInsumo(dados.CodigoProduto, dbContext),
                           $"Para excluir este produto não deve existir integração com sistema de gestão de compras.")
                .Executar();
        }

        /// <summary>
        /// Passes when the stock quantities across all branch rows sum to exactly zero. For
        /// example, rows of +5 and -5 sum to 0 and pass, while a single row of 0.001 fails.
        /// </summary>
        private bool _ValidarQuantidadeEmEstoque(string codigoProduto, EnterpriseDBContext dbContext)
        {
            return dbContext.ItensFiliaisEstoque
                 .Where(x => x.CodigoProduto == codigoProduto)
                 .Sum(x => x.Quantidade) == 0.000M;
        }

        /// <summary>
        /// A single row in any of the four tables (entry invoice items, exit invoice items, order
        /// items or supplier order items) is enough to block the deletion.
        /// </summary>
        private bool _ValidarMovimentacao(string codigoProduto, EnterpriseDBContext dbContext)
        {
            var itemNotaFiscalEntradaExistente = dbContext.ItensNotasFiscaisEntradas.Where(x => x.CodigoProduto == codigoProduto)
                                                     .FirstOrDefault();

            var itemNotaFiscalSaidaExistente = dbContext.ItensNotasFiscaisSaidas.Where(x => x.CodigoProduto == codigoProduto)
                                                   .FirstOrDefault();

            var itemPedidoExistente = dbContext.ItensPedidos.Where(x => x.CodigoProduto == codigoProduto)
                                                   .FirstOrDefault();

            var itemPedidoFornecedorExistente = dbContext.ItensPedidoFornecedor.Where(x => x.CodigoProduto == codigoProduto)
                                                   .FirstOrDefault();

            return itemNotaFiscalEntradaExistente == null && itemNotaFiscalSaidaExistente == null
                && itemPedidoExistente == null && itemPedidoFornecedorExistente == null;
        }

        private bool _ValidarProdutoSimilar(string codigoProduto, EnterpriseDBContext dbContext)
        {
            var produtoSimilarExistente = dbContext.ProdutosSimilares.Where(x => x.CodigoProduto == codigoProduto)
                                            .FirstOrDefault();

            return produtoSimilarExistente == null;
        }

        /// <summary>
        /// Allows deletion when there are no supplier links, or exactly one link whose supplier
        /// equals the product's own OidFornecedor. For example, one link to supplier 10 on a
        /// product with OidFornecedor 10 passes, one link to supplier 11 fails, and two links
        /// always fail.
        /// </summary>
        private bool _ValidarProdutoFornecedor(string codigoProduto, EnterpriseDBContext dbContext)
        {
            var produtoFornecedorDoProduto = dbContext.ProdutosFornecedores.Where(x => x.CodigoProduto == codigoProduto).ToList();

            if (produtoFornecedorDoProduto.Count != 0)
            {
                if (produtoFornecedorDoProduto.Count == 1)
                {
                    var idFornecedorRelacionado = produtoFornecedorDoProduto[0].CodigoFornecedor;
                    var produto = _ObterProduto((codigoProduto, dbContext));

                    // The ! assumes the memoized product lookup found a row. If it returns null,
                    // dereferencing OidFornecedor throws, and Executar turns that into a rollback.
                    return idFornecedorRelacionado == produto!.OidFornecedor;
                }

                return false;
            }

            return true;
        }
        private bool _ValidarIntegracaoComEcommerce(string codigoProduto, EnterpriseDBContext dbContext)
        {
            var skuProdutoEcommerce = dbContext.SkusProdutosECommerce.Where(x => x.CodigoProduto == codigoProduto).FirstOrDefault();

            return skuProdutoEcommerce == null;
        }

        /// <summary>
        /// Insumos are matched by CodigoExterno equal to the product code. With no match the check
        /// passes, and with a match only the first insumo found is checked against the purchasing
        /// tables.
        /// </summary>
        private bool _ValidarInsumo(string codigoProduto, EnterpriseDBContext dbContext)
        {
            Insumo? insumoDoProduto = dbContext.Insumos.Where(i => i.CodigoExterno == codigoProduto).FirstOrDefault();

            return insumoDoProduto == null || _ValidarIntegracaoComSistemaGestaoDeCompras(insumoDoProduto.Oid, dbContext);
        }

        /// <summary>
        /// Any solicitation detail or budgeted item that references the insumo oid blocks the
        /// deletion.
        /// </summary>
        private bool _ValidarIntegracaoComSistemaGestaoDeCompras(int oidInsumo, EnterpriseDBContext dbContext)
        {
            var detalhesSolicitacoesInsumo = dbContext.DetalhesSolicitacoes.Where(x => x.Insumo == oidInsumo)
                                            .FirstOrDefault();

            var itensOrcadosInsumo = dbContext.ItensOrcados.Where(x => x.Insumo == oidInsumo)
                                            .FirstOrDefault();

            return detalhesSolicitacoesInsumo == null && itensOrcadosInsumo == null;
        }

        /// <summary>
        /// Runs only after validation succeeds. Rows are removed child-first and each removal is
        /// saved on its own, so a failure partway leaves earlier deletions pending inside the
        /// transaction until Executar rolls them back.
        /// </summary>
        public ResultadoOperacao<GenericDeletarOutput> _ContinuarAposValidacoes(DeletarProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var controleExclusividadeProduto = new ControleDeExclusividadeProduto();

            // The lock is taken before any deletion and released at the end by
            // RemoverControleExclusividade using the same code and user oid.
            controleExclusividadeProduto.GerarControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);

            var itensFiliaisEstoque = dbContext.ItensFiliaisEstoque
                                                .Where(i => i.CodigoProduto == dados.CodigoProduto.ToString()).ToList();

            itensFiliaisEstoque?.ForEach(itemFiliaisEstoque =>
            {
                dbContext.Remove(itemFiliaisEstoque);
                dbContext.SaveChanges();
            });

            // SingleOrDefault throws if more than one row matches; that exception reaches
            // Executar's catch and rolls everything back.
            var produtosGesCad = dbContext.ProdutosGesCad.Where(i => i.CodigoProduto == dados.CodigoProduto.ToString())
                                                         .SingleOrDefault();

            if (produtosGesCad != null)
            {
                dbContext.Remove(produtosGesCad);
                dbContext.SaveChanges();
            }

            // The supplier-link validation admits at most one link, so SingleOrDefault sees zero
            // or one row here.
            var produtosFornecedor = dbContext.ProdutosFornecedores.Where(i => i.CodigoProduto == dados.CodigoProduto.ToString())
                                                                   .SingleOrDefault();

            if (produtosFornecedor != null)
            {
                dbContext.Remove(produtosFornecedor);
                dbContext.SaveChanges();
            }

            var contasAssociadas = dbContext.ContasAssociadasProdutos.Where(i => i.CodigoProduto == dados.CodigoProduto.ToString()).ToList();
            contasAssociadas?.ForEach(contaContabil =>
            {
                dbContext.Remove(contaContabil);
                dbContext.SaveChanges();
            });

            var relacionaAreasDeVendas = dbContext.RelacionaAreasDeVendasProdutos.Where(i => i.CodigoProduto == dados.CodigoProduto.ToString()).ToList();
            relacionaAreasDeVendas?.ForEach(area =>
            {
                dbContext.Remove(area);
                dbContext.SaveChanges();
            });

            var produtosAplicacoesVeiculos = dbContext.ProdutosAplicacoesVeiculos.Where(i => i.CodigoProduto == dados.CodigoProduto.ToString()).ToList();
            produtosAplicacoesVeiculos?.ForEach(aplicacao =>
            {
                dbContext.Remove(aplicacao);
                dbContext.SaveChanges();
            });

            var Imagens = dbContext.ImagensProdutos.Where(i => i.CodigoProduto == dados.CodigoProduto.ToString()).ToList();
            Imagens?.ForEach(imagemProduto =>
            {
                dbContext.Remove(imagemProduto);
                dbContext.SaveChanges();
            });

            var preCadastrosProdutos = dbContext.PreCadastrosProdutos.Where(i => i.CodigoProduto == dados.CodigoProduto.ToString())
                                                                     .SingleOrDefault();
            if (preCadastrosProdutos != null)
            {
                dbContext.Remove(preCadastrosProdutos);
                dbContext.SaveChanges();
            }

            var referenciaDeProdutos = dbContext.ReferenciasDeProdutos.Where(i => i.CodigoProduto == dados.CodigoProduto.ToString())
                                                                      .SingleOrDefault();
            if (referenciaDeProdutos != null)
            {
                dbContext.Remove(referenciaDeProdutos);
                dbContext.SaveChanges();
            }

            var tiposFreteProdutos = dbContext.TiposFreteProdutos.Where(i => i.CodigoProduto == dados.CodigoProduto.ToString()).ToList();
            tiposFreteProdutos?.ForEach(tipoFreteProduto =>
            {
                dbContext.Remove(tipoFreteProduto);
                dbContext.SaveChanges();
            });

            // The product row is removed after the tables that reference its code. The complement,
            // unique key, insumo and survey rows are removed afterwards.
            var produto = _ObterProduto((dados.CodigoProduto, dbContext));
            dbContext.Remove(produto!);
            dbContext.SaveChanges();

            var produtosComplemento = dbContext.ProdutosComplemento.Where(i => i.CodigoProduto == dados.CodigoProduto.ToString())
                                                                   .SingleOrDefault();
            if (produtosComplemento != null)
            {
                dbContext.Remove(produtosComplemento);
                dbContext.SaveChanges();
            }

            // The unique key is found by its description: for product code 123 the description
            // searched is "##PRODUTO##123".
            var chavesUnicas = dbContext.ChavesUnicas.Where(i => i.Descricao == $"##PRODUTO##{dados.CodigoProduto}")
                                                     .SingleOrDefault();
            if (chavesUnicas != null)
            {
                dbContext.Remove(chavesUnicas);
                dbContext.SaveChanges();
            }

            // Insumo and price-survey cleanup are matched by CodigoExterno, and the log is written
            // last, while the lock is still held.
            _ExcluirInsumo(dados.CodigoProduto, dbContext);
            _ExcluirPesquisaDePreco(dados.CodigoProduto, dados, dbContext);
            _IncluirLog("PRODUTOCAD", $" Exclusão do produto <{dados.CodigoProduto}>", dados, dbContext, "E");

            controleExclusividadeProduto.RemoverControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);

            return new ResultadoOperacao<GenericDeletarOutput>
            {
                Resultado = new GenericDeletarOutput
                {
                    Excluido = true
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// Builds one LogOperacao row with a fresh oid from GerarOid, the database timestamp and
        /// the user's branch, then saves it and returns true. Referencia is rebuilt from the
        /// product code rather than taken from the argument, and CodigoOperacao is fixed to "E".
        /// </summary>
        public bool _IncluirLog(string Arquivo, string Referencia, DeletarProdutoInput dados, EnterpriseDBContext dbContext, string operacao = "")
        {

            var oid = new GerarOid().Executar<LogOperacao>(dbContext);
            var referencia = $"Exclusão do produto <{dados.CodigoProduto}>";

            var log = new LogOperacao
            {
                Oid = oid,
                NumeroOrdem = 0,
                Arquivo = Arquivo,
                Data = new ObterDataHoraBD().Executar(dbContext),
                UsuarioOid = dados.OidUsuario,
                CodigoOperacao = "E",
                Opcao = $"API Enterprise/ Incluir - alterar - excluir produto via API",
                CodigoFilial = _ObterDadosUsuario((dados.OidUsuario, dbContext)).Resultado.CodigoFilial,
                NumeroDocumento = "",
                Referencia = referencia,
                ClienteOid = 7,
                CodigoProduto = dados.CodigoProduto,
                Sistema = "API",
                HistoricoAlteracao = ""
            };

            dbContext.Add(log);
            dbContext.SaveChanges();

            return true;
        }

        /// <summary>
        /// For each insumo whose CodigoExterno equals the product code, an Excluido row with that
        /// insumo's oid is inserted and saved, then removed and saved again. The insumo row itself
        /// is not removed here.
        /// </summary>
        public void _ExcluirInsumo(string codigoProduto, EnterpriseDBContext dbContext)
        {
            var insumoTabela = dbContext.Insumos.Where(i => i.CodigoExterno == codigoProduto).ToList();

            insumoTabela?.ForEach(insumo =>
            {
                var excluirInsumo = new Excluido
                {
                    Oid = insumo.Oid,
                    ExcluidoPor = 1,
                    AplicativoOid = 7
                };

                dbContext.Add(excluirInsumo);
                dbContext.SaveChanges();

                dbContext.Remove(excluirInsumo);
                dbContext.SaveChanges();
            });
        }

        /// <summary>
        /// For each survey tied to the product code, its compositions are marked for removal before
        /// the survey itself. A single SaveChanges at the end then applies all of these removals
        /// together.
        /// </summary>
        public void _ExcluirPesquisaDePreco(string codigoProduto, DeletarProdutoInput dados, EnterpriseDBContext dbContext)
        {
            var pesquisas = dbContext.Pesquisas.Where(i => i.CodigoExterno == codigoProduto).ToList();

            pesquisas?.ForEach(pesquisa =>
            {
                var composicoes = dbContext.Composicoes.Where(i => i.OidPesquisa == pesquisa.Oid).ToList();
                composicoes?.ForEach(composicao =>
                {
                    dbContext.Remove(composicao);
                });

                dbContext.Remove(pesquisa);
            });

            dbContext.SaveChanges();
        }

        /// <summary>
        /// Product lookup by code, wrapped by MemoizeOneArgument with a (code, context) tuple as
        /// the argument. Validation and deletion both call it with the same tuple. SingleOrDefault
        /// throws if two products share a code.
        /// </summary>
        private Func<(string, EnterpriseDBContext), Models.Produto?> _ObterProduto = new MemoizeOneArgument<(string, EnterpriseDBContext), Models.Produto?>(input =>
            input.Item2.Produtos.Where(x => x.Codigo == input.Item1).SingleOrDefault()
        ).Memoize();

        /// <summary>
        /// User data lookup wrapped the same way, keyed by (user oid, context), and used by
        /// _IncluirLog to fill the branch code.
        /// </summary>
        public Func<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>> _ObterDadosUsuario = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>>(input =>
            new ObterDadosUsuario().Executar(input.Item1, input.Item2)
        ).Memoize();
    }
}
