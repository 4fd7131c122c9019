/*
 * Registers a product's stock settings for one branch inside a single transaction. Executar opens
 * the transaction and runs the validation pipeline. Only when validation succeeds does it insert
 * the ItemFilialEstoque row, convert it to the output and commit. A validation failure is also
 * committed and returned as error E000A, while any exception rolls back and is turned into an
 * error result. The insert sits between product exclusivity control calls and is followed by an
 * operation log row, and user data comes through one shared delegate field.
 */
using System;
using System.Linq;
using Enterprise.Models;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Validacoes;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.UseCases.Parametro;
using Enterprise.UseCases.Usuario;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Produto.Utils;
using Enterprise.UseCases.Produto.Conversores;

namespace Enterprise.UseCases.Produto
{
    public class CadastrarFilialProduto
    {
        public ResultadoOperacao<CadastrarFilialProdutoOutput> Executar(CadastrarFilialProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction starts before validation, so the existence lookups and the later
                // insert, exclusivity and log writes all run inside it.
                transactionContext.BeginTransaction(dbContext);

                // A null input skips every validator, since they all dereference dados, and yields
                // the generic invalid-input result instead.
                ResultadoValidacao<CadastrarFilialProdutoInput> resultadoValidacoes = dados != null ? _ExecutarValidacoes(dados, dbContext) : new DadosInvalidosValidacao<CadastrarFilialProdutoInput>().ObterResutadoInvalidoInputDados();

                ResultadoOperacao<CadastrarFilialProdutoOutput> resultadoExecucao;

                if (resultadoValidacoes.DadosValidos)
                {
                    resultadoExecucao = _ContinuarAposValidacoes(dados, dbContext, transactionContext);
                }
                else
                {
                    // A validation failure becomes error E000A: the pipeline's message is passed
                    // to the error text under the %mensagem key, and Resultado stays null.
                    resultadoExecucao = new ResultadoOperacao<CadastrarFilialProdutoOutput>
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new()
                            {
                                {"%mensagem", resultadoValidacoes.Mensagem}
                            })
                        }
                    };
                }

                // Commit runs on both branches, so a rejected request still ends its transaction
                // normally rather than rolling back.
                transactionContext.Commit();

                return resultadoExecucao;
            }
            catch (Exception e)
            {
                // Any exception, including SingleOrDefault finding more than one matching row,
                // undoes the transaction and comes back as a result instead of propagating.
                transactionContext.Rollback();
                return Enterprise.Utils.ObterResultadoOperacaoParaExcecao<CadastrarFilialProdutoOutput>.Obter(e);
            }
        }

        public ResultadoValidacao<CadastrarFilialProdutoInput> _ExecutarValidacoes(CadastrarFilialProdutoInput dados, EnterpriseDBContext dbContext)
        {
            // The product existence lookup runs before the pipeline is built, so it executes even
            // when CodigoProduto is empty; the pipeline only reads its outcome, and a null or
            // failed lookup counts as not found.
            ResultadoOperacao<bool> resultadoValidarExistenciaProduto = new ValidarExistenciaProduto().Executar(dados.CodigoProduto, dbContext);

            // Rules in order: product code present, product exists, exclusivity check true, branch
            // code present, delivery type present, maximum stock at least the minimum (10 and 10
            // passes), no existing product-branch row, branch exists, minimum purchase quantity,
            // delivery type format.
            return new PipelineValidacoes<CadastrarFilialProdutoInput>(dados)
                .Adicionar(_ => !string.IsNullOrEmpty(dados.CodigoProduto), "Codigo Produto é obrigatório.")
                .Adicionar(_ => resultadoValidarExistenciaProduto != null && resultadoValidarExistenciaProduto.Status == StatusOperacao.SUCESSO && resultadoValidarExistenciaProduto.Resultado, $"Produto não encontrado para o codigo ({dados.CodigoProduto}) informado.")
                .Adicionar(_ => new ControleDeExclusividadeProduto().VerificarControleExclusividade(dados.CodigoProduto, dbContext), _ => $"Produto [{dados.CodigoProduto}] está em uso.")
                .Adicionar(_ => !string.IsNullOrEmpty(dados.CodigoFilial), "Código da Filial é obrigatória.")
                .Adicionar(_ => !string.IsNullOrEmpty(dados.TipoEntrega), "Tipo de Entrega é obrigatória.")
                .Adicionar(_ => dados.QtdeEstoqueMaximo >= dados.QtdeEstoqueMinimo, "A quantidade máxima de estoque deve ser maior ou igual a quantidade mínima em estoque.")
                .Adicionar(_ => _ValidarSeExisteFilialProduto(dados.CodigoProduto, dados.CodigoFilial, dbContext), _ => $"Já existe registro cadastrado da filial [{dados.CodigoFilial}] para o produto [{dados.CodigoProduto}].")
                .Adicionar(_ => _ValidarCodigoFilial(dados.CodigoFilial, dbContext), _ => $"Filial [{dados.CodigoFilial}] não encontrada.")
                .Adicionar(_ => _ValidarQuantidadeMinimaCompra(dados.QtdeMinimaCompra, dados.OidUsuario, dbContext), "Quantidade mínima de compra deve ser maior que 0.")
                .Adicionar(_ => new ValidarTipoEntrega().Validar(dados.TipoEntrega), "O Tipo de Entrega deve possuir um ou mais valores desta lista: CA, EL, EO, FL, FO, separados por vírgula, sem repetição e sem espaço entre eles.")
                .Executar();
        }

        /// <summary>
        /// Despite the name, this returns true when no ItensFiliaisEstoque row matches the product
        /// and branch, so a duplicate registration fails; SingleOrDefault throws if two or more
        /// rows already match.
        /// </summary>
        public bool _ValidarSeExisteFilialProduto(string codigoProduto, string codigoFilial, EnterpriseDBContext dbContext)
        {
            return dbContext.ItensFiliaisEstoque.Where(x => x.CodigoProduto == codigoProduto && x.CodigoFilial == codigoFilial).SingleOrDefault() == null;
        }

        /// <summary>
        /// Returns true when exactly one branch has this code; zero matches give false, and several
        /// matches throw.
        /// </summary>
        public bool _ValidarCodigoFilial(string codigoFilial, EnterpriseDBContext dbContext)
        {
            return dbContext.Filiais.Where(x => x.CodigoFilial == codigoFilial).SingleOrDefault() != null;
        }

        public bool _ValidarQuantidadeMinimaCompra(decimal quantidadeMinimaCompra, int oidUsuario, EnterpriseDBContext dbContext)
        {
            // The parameter is looked up for the requesting user's branch, taken from the user
            // data, not for dados.CodigoFilial.
            ObterParametroInput obterParametroInput = new ObterParametroInput
            {
                NomeInterno = "EXIGIR_QUANTIDADE_MINIMA_COMPRA_CADASTRO_PRODUTO",
                OidItem = _ObterDadosUsuario((oidUsuario, dbContext)).Resultado.OidFilial
            };
            ResultadoOperacao<ObterParametroOutput> resultadoOperacaoParametro = new ObterParametros().Executar(obterParametroInput, dbContext, true);

            // Any value other than S, for example N, disables the rule, so a quantity of 0 passes;
            // with S, 0 fails and 0.5 passes.
            if (resultadoOperacaoParametro.Resultado.Valor != "S")
            {
                return true;
            }

            return quantidadeMinimaCompra > 0;
        }

        /// <summary>
        /// Reached only after validation succeeds; it inserts the row and converts the saved
        /// entity, using the context, into the output contract.
        /// </summary>
        public ResultadoOperacao<CadastrarFilialProdutoOutput> _ContinuarAposValidacoes(CadastrarFilialProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var filialProduto = _IncluirFilialProduto(dados, dbContext, transactionContext);

            return new ResultadoOperacao<CadastrarFilialProdutoOutput>
            {
                Resultado = new CadastrarFilialProdutoOutput
                {
                    FilialProduto = new ConversorFilialProdutoOutput().ConverterObjetoFilialProdutoEmFilialProdutoOutput(filialProduto, dbContext)
                },
                Erro = null,
                Status = StatusOperacao.SUCESSO
            };
        }

        public ItemFilialEstoque _IncluirFilialProduto(CadastrarFilialProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            ControleDeExclusividadeProduto controleDeExclusividadeProduto = new ControleDeExclusividadeProduto();
            // The exclusivity control is created before the insert and removed only after
            // SaveChanges succeeds; an exception in between skips the removal and goes to the
            // rollback in Executar.
            controleDeExclusividadeProduto.GerarControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);

            // Only the request fields are copied; the old stock and reserved quantities start at 0
            // and the check digit is empty.
            ItemFilialEstoque filialProduto = new ItemFilialEstoque
            {
                CodigoFilial = dados.CodigoFilial,
                CodigoProduto = dados.CodigoProduto,
                QuantidadeEstoqueMinimo = dados.QtdeEstoqueMinimo,
                QuantidadeEstoqueMaximo = dados.QtdeEstoqueMaximo,
                QuantidadeMinimaCompra = dados.QtdeMinimaCompra,
                TipoEntrega = dados.TipoEntrega,
                DigitoVerificador = "",
                QuantidadeEstoqueAntigo = 0,
                QuantidadeReservada = 0,
            };
            dbContext.Add(filialProduto);
            dbContext.SaveChanges();

            controleDeExclusividadeProduto.RemoverControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);
            // The log is written after the insert and the exclusivity removal, so an exception
            // while logging still reaches Executar's rollback.
            _IncluirLog("PRODUTOCAD", $"Inclusão de filial - <{dados.CodigoFilial}>", dados, dbContext, "I");

            return filialProduto;
        }

        /// <summary>
        /// Writes one LogOperacao row with the database's current time; CodigoOperacao is always I,
        /// and the branch code recorded is the user's, not the registered branch.
        /// </summary>
        public bool _IncluirLog(string Arquivo, string Referencia, CadastrarFilialProdutoInput dados, EnterpriseDBContext dbContext, string operacao = "")
        {
            // The Oid is generated before the entity is built so it can be set explicitly on the
            // new row.
            int oidLog = new GerarOid().Executar<LogOperacao>(dbContext);
            LogOperacao log = new LogOperacao
            {
                Oid = oidLog,
                NumeroOrdem = 0,
                Arquivo = Arquivo,
                Data = new ObterDataHoraBD().Executar(dbContext),
                UsuarioOid = dados.OidUsuario,
                CodigoOperacao = "I",
                Opcao = "API Enterprise/ Incluir - alterar - excluir produto via API",
                CodigoFilial = _ObterDadosUsuario((dados.OidUsuario, dbContext)).Resultado.CodigoFilial,
                NumeroDocumento = "",
                Referencia = Referencia,
                ClienteOid = 7,
                CodigoProduto = dados.CodigoProduto,
                Sistema = "API",
                HistoricoAlteracao = "",
            };
            dbContext.Add(log);
            dbContext.SaveChanges();
            return true;
        }

        /// <summary>
        /// The minimum purchase check and the log call both get user data through this per-instance
        /// delegate with the same (user, context) tuple. Both dereference Resultado directly, so a
        /// null result throws and ends in rollback.
        /// </summary>
        public Func<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>> _ObterDadosUsuario = new Enterprise.Utils.MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>>(input => new ObterDadosUsuario().Executar(input.Item1, input.Item2)).Memoize();
    }
}
