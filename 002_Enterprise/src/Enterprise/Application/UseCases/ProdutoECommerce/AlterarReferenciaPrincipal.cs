/*
 * Changes the main reference of one e-commerce product inside a database transaction and returns
 * the updated product with its SKUs. Executar opens the transaction and runs the validation
 * pipeline. Only when validation passes does it call _ContinuarAposValidacoes, which updates the
 * row, writes an operation log and reloads the product with its related entities. The memoized
 * lookups are instance fields shared by validation and update, keyed by the value plus the
 * dbContext. Thrown failures and validation failures both come back as a ResultadoOperacao with
 * status ERRO.
 */
#pragma warning disable CA1848

using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.UseCases.ProdutoECommerce.Contratos;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using Enterprise.UseCases.ProdutoECommerce.Conversores;

namespace Enterprise.UseCases.ProdutoECommerce
{
    public class AlterarReferenciaPrincipal
    {
        public ResultadoOperacao<AlterarReferenciaPrincipalOutput> Executar(int oidUsuario, int idProdutoECommerce, AlterarReferenciaPrincipalInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction starts before validation so the reads done by the checks and the
                // later writes all run on it.
                transactionContext.BeginTransaction(dbContext);
                ResultadoValidacao<AlterarReferenciaPrincipalInput> validacoes = _ExecutarValidacoes(oidUsuario, idProdutoECommerce, dados, dbContext);

                // Validation failures become error code E000A, with the pipeline's message
                // substituted into the %mensagem placeholder of the looked-up text.
                ResultadoOperacao<AlterarReferenciaPrincipalOutput> resultado = validacoes.DadosValidos
                    ? _ContinuarAposValidacoes(oidUsuario, idProdutoECommerce, dados, dbContext, transactionContext)
                    : new ResultadoOperacao<AlterarReferenciaPrincipalOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validacoes.Mensagem } })
                        }
                    };
                
                // Commit is reached on both branches, so a failed validation still commits the
                // transaction, which then holds only reads; only a thrown exception leads to
                // Rollback.
                transactionContext.Commit();
                return resultado;
            }
            catch (Exception ex)
            {
                // Rollback undoes both SaveChanges calls of the update path, so the reference
                // change and its log entry are stored together or not at all.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<AlterarReferenciaPrincipalOutput>.Obter(ex);
            }
        }

        #region Métodos Memoizados

        /// <summary>
        /// The same (oidUsuario, dbContext) key is used by the first check, by that check's error
        /// message and by the log's CodigoFilial.
        /// </summary>
        private Func<(int? oidUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<Usuario.ObterDadosUsuarioOutput>> _ObterDadosUsuario =
            new MemoizeOneArgument<(int? oidUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<Usuario.ObterDadosUsuarioOutput>>
                (input => new Usuario.ObterDadosUsuario().Executar(input.oidUsuario, input.dbContext))
                .Memoize();

        private Func<(string referencia, EnterpriseDBContext dbContext), Models.Produto> _ObterProdutoPorReferencia =
            new MemoizeOneArgument<(string referencia, EnterpriseDBContext dbContext), Models.Produto>
                (input => {
                    Models.Produto? produto =
                       input.dbContext
                            .Produtos
                            .Where(x => x.Referencia == input.referencia)
                            .SingleOrDefault();

                    input.dbContext.DisposeEntity(produto);

                    return produto;
                })
                .Memoize();

        /// <summary>
        /// Includes PlataformaECommerce and leaves the entity tracked; _AlterarReferenciaPrincipal
        /// calls it with the same key as the validation step and edits the returned instance
        /// directly before saving.
        /// </summary>
        private Func<(int idProdutoECommerce, EnterpriseDBContext dbContext), Models.ProdutoECommerce?> _ObterProdutoECommercePorId =
            new MemoizeOneArgument<(int idProdutoECommerce, EnterpriseDBContext dbContext), Models.ProdutoECommerce?>
                (input => input.dbContext
                               .ProdutosECommerce
                               .Include(x => x.PlataformaECommerce)
                               .Where(x => x.Id == input.idProdutoECommerce)
                               .SingleOrDefault())
                .Memoize();

        /// <summary>
        /// Maps a platform oid to the value compared against IDERIS. Values above 100000 are looked
        /// up and replaced by the row's CategoriaPaiOid; smaller values, and larger ones with no
        /// matching row, pass through unchanged. Example: 500 returns 500, and 150000 whose row has
        /// CategoriaPaiOid 600 returns 600.
        /// </summary>
        private Func<(int oidPlataforma, EnterpriseDBContext dbContext), int> _ObterOrigemPlataforma =
            new MemoizeOneArgument<(int oidPlataforma, EnterpriseDBContext dbContext), int>
                (input =>
                 {
                     var plataforma = input.oidPlataforma > 100000 ? input.dbContext
                                   .PlataformasECommerce
                                   .Where(x => x.Oid == input.oidPlataforma)
                                   .SingleOrDefault() : null;
                     return plataforma != null ? plataforma.CategoriaPaiOid : input.oidPlataforma;
                 }).Memoize();

        #endregion Métodos Memoizados

        /// <summary>
        /// The user check's message reads Erro!.Mensagem from the same memoized result, so it
        /// relies on a failed user lookup carrying an Erro.
        /// </summary>
        public ResultadoValidacao<AlterarReferenciaPrincipalInput> _ExecutarValidacoes(int oidUsuario, int idProdutoECommerce, AlterarReferenciaPrincipalInput dados, EnterpriseDBContext dbContext)
        {
            return new PipelineValidacoes<AlterarReferenciaPrincipalInput>(dados)
                .Adicionar(_ => _ObterDadosUsuario((oidUsuario, dbContext)).Status == StatusOperacao.SUCESSO,
                           _ => $"Erro ao obter informações do usuário: {_ObterDadosUsuario((oidUsuario, dbContext)).Erro!.Mensagem}")
                .Adicionar(_ => _ObterOrigemPlataforma((dados.OidPlataforma, dbContext)) == Oids.Oid.PlataformaECommerce.IDERIS,
                           _ => "É obrigatório informar o OidPlataforma. Observação: este recurso está habilitado apenas para o integrador Ideris (Oid: 39598).")
                .Adicionar(_ => _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)) != null,
                           _ => $"ProdutoECommerce de ID ({idProdutoECommerce}) não encontrado.")
                .Adicionar(_ => !string.IsNullOrWhiteSpace(dados.Referencia),
                           _ => $"A 'Referencia' é obrigatória.")
                .Adicionar(_ => _ValidarReferenciaPreExistenteProdutoECommerce(dados, dbContext),
                           _ => $"A 'Referencia' {dados.Referencia} já existe para outro produto da plataforma Ideris (39598) na PRODUTO_ECOMMERCE.")
                .Executar();
        }

        /// <summary>
        /// True only when no ProdutoECommerce on the given platform already has this reference, the
        /// product being edited included, so resubmitting its current reference fails. Two or more
        /// matches make SingleOrDefault throw, which Executar turns into a rollback and an error
        /// result.
        /// </summary>
        private bool _ValidarReferenciaPreExistenteProdutoECommerce(AlterarReferenciaPrincipalInput dados, EnterpriseDBContext dbContext)
            => dbContext.ProdutosECommerce
                        .Where(x => x.Referencia == dados.Referencia
                                     && x.PlataformaECommerceOid == dados.OidPlataforma)
                        .SingleOrDefault() == null;

        /// <summary>
        /// Runs only after validation passed, so the product lookup inside
        /// _AlterarReferenciaPrincipal is expected to find the row; the SKUs are read separately
        /// and passed to the converter with the reloaded product.
        /// </summary>
        public ResultadoOperacao<AlterarReferenciaPrincipalOutput> _ContinuarAposValidacoes(
            int oidUsuario,
            int idProdutoECommerce,
            AlterarReferenciaPrincipalInput dados,
            EnterpriseDBContext dbContext,
            ITransactionContext transactionContext)
        {
            Models.ProdutoECommerce produtoECommerce = _AlterarReferenciaPrincipal(oidUsuario, idProdutoECommerce, dados, dbContext);

            List<Models.SkuProdutoECommerce> listaSkusProdutoECommerce = dbContext.SkusProdutosECommerce
                                                                                    .Where(x => x.ProdutoECommerceId == produtoECommerce.Id)
                                                                                    .ToList();

            return new ResultadoOperacao<AlterarReferenciaPrincipalOutput>()
            {
                Resultado = new AlterarReferenciaPrincipalOutput() { ProdutoECommerce = new ConversorProdutoECommerceOutput().Converter(produtoECommerce, listaSkusProdutoECommerce) },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        private Models.ProdutoECommerce? _AlterarReferenciaPrincipal(int oidUsuario, int idProdutoECommerce, AlterarReferenciaPrincipalInput dados, EnterpriseDBContext dbContext)
        {
            var dataAtual = new ObterDataHoraBD().Executar(dbContext);
            var produtoECommerce = _ObterProdutoECommercePorId((idProdutoECommerce, dbContext)!);
            // The old reference is captured before the assignment below so the log entry can
            // record both values.
            var referenciaAntiga = produtoECommerce!.Referencia;

            produtoECommerce.Referencia = dados.Referencia;
            // A null IntegradoSite in the input keeps the stored flag; only a supplied value
            // overwrites it.
            produtoECommerce.IntegradoSite = dados.IntegradoSite.HasValue ? dados.IntegradoSite.Value : produtoECommerce.IntegradoSite;
            produtoECommerce.DataAtualizacaoCadastro = dataAtual;

            dbContext.Update(produtoECommerce);
            // The product change is saved before the log is built; both saves stay inside the
            // transaction opened by Executar.
            dbContext.SaveChanges();

            var logOperacao = _GerarLogOperacao(oidUsuario, idProdutoECommerce, referenciaAntiga, dados.Referencia, dbContext);
            dbContext.Add(logOperacao);
            dbContext.SaveChanges();

            // Reloads the product by Id with brand, SKUs, categories with their
            // CategoriaECommerce, subcategory, department and platform for the output conversion;
            // returns null if no row matches.
            return dbContext.ProdutosECommerce
                    .Select(x => x)
                    .Include(x => x.MarcaECommerce)
                    .Include(x => x.SkuProdutoECommerce)
                    .Include(x => x.CategoriasProdutoECommerce).ThenInclude(x => x.CategoriaECommerce)
                    .Include(x => x.SubCategoriaECommerce)
                    .Include(x => x.DepartamentoECommerce)
                    .Include(x => x.PlataformaECommerce)
                    .Where(x => x.Id == idProdutoECommerce)
                    .SingleOrDefault();
        }

        /// <summary>
        /// Builds the audit row without saving it; the caller adds and saves it. Referencia holds
        /// text such as "Alteração referencia principal de A1 para B2." for old A1 and new B2, and
        /// CodigoProduto holds the Id as text. CodigoFilial comes from the memoized user data,
        /// which validation has already required to be a success.
        /// </summary>
        private Models.LogOperacao _GerarLogOperacao(int oidUsuario, int idProdutoECommerce, string referenciaAntiga, string referencia, EnterpriseDBContext dbContext)
        {
            var oid = new GerarOid().Executar<LogOperacao>(dbContext);
            var dataAtual = new ObterDataHoraBD().Executar(dbContext);

            return new LogOperacao()
            {
                Oid = oid,
                NumeroOrdem = 0,
                Arquivo = "P.ECommerce",
                Data = dataAtual,
                UsuarioOid = oidUsuario,
                CodigoOperacao = "A",
                Opcao = "Enterprise API - ProdutoECommerce - Alterar Variação Principal",
                CodigoFilial = _ObterDadosUsuario((oidUsuario, dbContext)).Resultado!.CodigoFilial,
                NumeroDocumento = string.Empty,
                Referencia = $"Alteração referencia principal de {referenciaAntiga} para {referencia}.",
                ClienteOid = 7,
                CodigoProduto = idProdutoECommerce.ToString(),
                Sistema = "API"!,
                HistoricoAlteracao = string.Empty,
            };
        }
    }

    /// <summary>
    /// On success, ProdutoECommerce is filled by ConversorProdutoECommerceOutput; on error the
    /// whole Resultado is null instead.
    /// </summary>
    public record AlterarReferenciaPrincipalOutput
    {
        public ProdutoECommerceOutput? ProdutoECommerce { get; set; }
    }
}
