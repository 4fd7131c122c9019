/*
 * Updates the stock settings of an existing product-branch stock record inside one transaction:
 * minimum stock, maximum stock, minimum purchase quantity and delivery type. Executar begins the
 * transaction and runs the validation pipeline. On valid input, _ContinuarAposValidacoes calls
 * _AtualizarFilialProduto, which takes an exclusivity control, changes the tracked record, saves
 * it, writes a log row and releases the control. The memoize-wrapped fields are shared by
 * validation and update, and both fetch the record through the same lookup. Invalid input becomes
 * an E000A error result, and Commit still runs for it; any exception rolls back and is mapped by
 * ObterResultadoOperacaoParaExcecao.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.UseCases.Usuario;
using Newtonsoft.Json;
using Enterprise.UseCases.Produto.Utils;
using Enterprise.UseCases.Produto.Conversores;

namespace Enterprise.UseCases.Produto
{
    public class AtualizarFilialProduto {

        /// <summary>
        /// Finds the ItemFilialEstoque row for a product and branch pair. SingleOrDefault returns
        /// null when no row matches and throws when more than one does. The context is part of the
        /// key tuple.
        /// </summary>
        private Func<(string CodigoProduto, string CodigoFilial, EnterpriseDBContext dbContext), ItemFilialEstoque> _ObterItemFilialEstoque =
            new MemoizeOneArgument<(string CodigoProduto, string CodigoFilial, EnterpriseDBContext dbContext), ItemFilialEstoque>(input => input.dbContext.ItensFiliaisEstoque.Where(i => i.CodigoProduto == input.CodigoProduto && i.CodigoFilial == input.CodigoFilial).SingleOrDefault()).Memoize();
    
        /// <summary>
        /// Runs ObterDadosUsuario for a user id and context. Callers read .Resultado directly for
        /// OidFilial and CodigoFilial.
        /// </summary>
        public Func<(int OidUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<ObterDadosUsuarioOutput>> _ObterDadosUsuario =
            new MemoizeOneArgument<(int OidUsuario, EnterpriseDBContext dbContext), ResultadoOperacao<ObterDadosUsuarioOutput>>(input => new ObterDadosUsuario().Executar(input.OidUsuario, input.dbContext)).Memoize();

        /// <summary>
        /// Yields ATUALIZACAO when CodigoFilial is non-empty and INCLUSAO otherwise.
        /// </summary>
        private Func<AtualizarFilialProdutoInput, Operacao> _ObterTipoOpercao = new MemoizeOneArgument<AtualizarFilialProdutoInput, Operacao>(dados => !string.IsNullOrEmpty(dados.CodigoFilial) ? Operacao.ATUALIZACAO : Operacao.INCLUSAO).Memoize();

        public ResultadoOperacao<AtualizarFilialProdutoOutput> Executar(AtualizarFilialProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                // The transaction opens before validation, so the validation reads and the later
                // update share it.
                transactionContext.BeginTransaction(dbContext);
                ResultadoValidacao<AtualizarFilialProdutoInput> validacoes = _ExecutarValidacoes(dados, dbContext);
                ResultadoOperacao<AtualizarFilialProdutoOutput> resultado;

                if (validacoes.DadosValidos)
                {
                    resultado = _ContinuarAposValidacoes(dados, dbContext, transactionContext);
                }
                else
                {
                    resultado = new ResultadoOperacao<AtualizarFilialProdutoOutput>()
                    {
                        Resultado = null,
                        Status = StatusOperacao.ERRO,
                        Erro = new ErroSistema()
                        {
                            CodigoErro = "E000A",
                            Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>(){{"%mensagem", validacoes.Mensagem }})
                        }
                    };
                }

                // Reached for both valid and invalid input, since an invalid result is built as a
                // value rather than thrown.
                transactionContext.Commit();
                return resultado;
            }
            catch (Exception e)
            {
                // Rollback only happens on an exception, including one thrown from the exclusivity
                // control, SaveChanges or the log insert.
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<AtualizarFilialProdutoOutput>.Obter(e);
            }
        }

        public ResultadoValidacao<AtualizarFilialProdutoInput> _ExecutarValidacoes(AtualizarFilialProdutoInput dados, EnterpriseDBContext dbContext)
        {
            // The product existence check runs before the pipeline is built, so it executes even
            // when CodigoProduto is empty.
            ResultadoOperacao<bool> validarExistenciaProduto = new ValidarExistenciaProduto().Executar(dados.CodigoProduto, dbContext);

            // The stock rules depend on which quantities are sent. With both sent, max must be at
            // least min, so max 10 with min 12 fails. With only max sent, it is compared to the
            // stored minimum: stored min 5 and new max 3 fails. With only min sent, it is compared
            // to the stored maximum. Minimum purchase is checked only when present.
            return new PipelineValidacoes<AtualizarFilialProdutoInput>(dados)               
               .Adicionar(_ => !string.IsNullOrEmpty(dados.CodigoProduto), "Codigo Produto é obrigatório.")

               .Adicionar(_ => validarExistenciaProduto != null && validarExistenciaProduto.Status == StatusOperacao.SUCESSO && validarExistenciaProduto.Resultado, "Produto não encontrado para o codigo (" + dados.CodigoProduto + ") informado.")

               .Adicionar(_ => new ControleDeExclusividadeProduto().VerificarControleExclusividade(dados.CodigoProduto, dbContext), _ => $"Filial do Produto [{dados.CodigoProduto}] está em uso.")

               .Adicionar(_ => !string.IsNullOrEmpty(dados.CodigoFilial), "Código da Filial é obrigatória.")

               .Adicionar(_ => _ObterItemFilialEstoque((dados.CodigoProduto, dados.CodigoFilial, dbContext)) != null, _ => $"Não foi encontrado registro na 'ItemFilEst' para Filial [{dados.CodigoFilial}] / produto [{dados.CodigoProduto}].")

               .Adicionar(_ => !string.IsNullOrEmpty(dados.TipoEntrega) ? new ValidarTipoEntrega().Validar(dados.TipoEntrega) : true, "O Tipo de Entrega deve possuir um ou mais valores desta lista: CA, EL, EO, FL, FO, separados por vírgula, sem repetição e sem espaço entre eles.")

               .Adicionar(_ => !dados.QtdeEstoqueMaximo.HasValue || !dados.QtdeEstoqueMinimo.HasValue || dados.QtdeEstoqueMaximo.Value >= dados.QtdeEstoqueMinimo.Value, "A quantidade máxima de estoque deve ser maior ou igual a quantidade mínima em estoque.")

               .Adicionar(_ => !dados.QtdeEstoqueMaximo.HasValue || dados.QtdeEstoqueMinimo.HasValue || _ValidarQuantidadeEstoqueMaximo(dados, dbContext), "A quantidade máxima de estoque deve ser maior ou igual a quantidade mínima em estoque que está registrada no cadastro.")

               .Adicionar(_ => dados.QtdeEstoqueMaximo.HasValue || !dados.QtdeEstoqueMinimo.HasValue || _ValidarQuantidadeEstoqueMinimo(dados, dbContext), "A quantidade mínima de estoque deve ser menor ou igual a quantidade maxima em estoque que está registrada no cadastro.")
               
               .Adicionar(_ => !dados.QtdeMinimaCompra.HasValue || _ValidarQuantidadeMinimaCompra(dados.QtdeMinimaCompra.Value,dados.OidUsuario, dbContext) , "Quantidade mínima de compra deve ser maior que 0.")

               .Executar();
        }

        /// <summary>
        /// Used when only QtdeEstoqueMinimo is sent. With a stored maximum of 20, a new minimum of
        /// 25 returns false and 20 returns true.
        /// </summary>
        private bool _ValidarQuantidadeEstoqueMinimo(AtualizarFilialProdutoInput dados, EnterpriseDBContext dbContext)
        {
            ItemFilialEstoque itemFilialEstoque = _ObterItemFilialEstoque((dados.CodigoProduto, dados.CodigoFilial, dbContext));

            if(itemFilialEstoque.QuantidadeEstoqueMaximo >= dados.QtdeEstoqueMinimo.Value)
                return true;

            return false;
        }

        /// <summary>
        /// Used when only QtdeEstoqueMaximo is sent. With a stored minimum of 5, a new maximum of 5
        /// passes and 4 fails.
        /// </summary>
        private bool _ValidarQuantidadeEstoqueMaximo(AtualizarFilialProdutoInput dados, EnterpriseDBContext dbContext)
        {
            ItemFilialEstoque itemFilialEstoque = _ObterItemFilialEstoque((dados.CodigoProduto, dados.CodigoFilial, dbContext));

            if(itemFilialEstoque.QuantidadeEstoqueMinimo <= dados.QtdeEstoqueMaximo.Value)
                return true;

            return false;
        }

        /// <summary>
        /// The requirement is switched by a parameter looked up for the user's branch (OidFilial
        /// from user data).
        /// </summary>
        private bool _ValidarQuantidadeMinimaCompra(decimal quantidadeMinimaCompra, int oidUsuario, EnterpriseDBContext dbContext)
        {
            var obterParametroInput = new Enterprise.UseCases.Parametro.ObterParametroInput()
            {
                NomeInterno = "EXIGIR_QUANTIDADE_MINIMA_COMPRA_CADASTRO_PRODUTO",
                OidItem = _ObterDadosUsuario((oidUsuario, dbContext)).Resultado.OidFilial
            };

            var ResultadoParametro = new Enterprise.UseCases.Parametro.ObterParametros().Executar(obterParametroInput, dbContext, true);
            // Any parameter value other than "S" accepts every quantity. So 0 passes under "N" and
            // fails under "S".
            if(ResultadoParametro.Resultado.Valor != "S")
                return true;

            return quantidadeMinimaCompra > 0;
        }

        /// <summary>
        /// Wraps the update result in the use-case output. An ERRO from the update is re-issued as
        /// E000A with the inner message inserted.
        /// </summary>
        public ResultadoOperacao<AtualizarFilialProdutoOutput> _ContinuarAposValidacoes(AtualizarFilialProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            ResultadoOperacao<ItemFilialEstoqueOutput> resultadoAtualizar = _AtualizarFilialProduto(dados, dbContext, transactionContext);

            if (resultadoAtualizar.Status != StatusOperacao.ERRO)
            {
                return new ResultadoOperacao<AtualizarFilialProdutoOutput>()
                {
                    Resultado = new AtualizarFilialProdutoOutput()
                    {
                        FilialProduto = resultadoAtualizar.Resultado
                    },

                    Erro = null,
                    Status = StatusOperacao.SUCESSO
                };
            }
            else
            {
                return new ResultadoOperacao<AtualizarFilialProdutoOutput>()
                {
                    Resultado = null,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema()
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>(){{"%mensagem", resultadoAtualizar.Erro.Mensagem }})
                    }
                };
            }
        }

        /// <summary>
        /// Steps run in this order: take the exclusivity control (keyed by CodigoFilial and user),
        /// change and save the record, write the log, then release the control. If an exception
        /// escapes before the release, RemoverControleExclusividade is not reached and Executar
        /// rolls back.
        /// </summary>
        public ResultadoOperacao<ItemFilialEstoqueOutput> _AtualizarFilialProduto(AtualizarFilialProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            var controle = new ControleDeExclusividadeProduto();

            controle.GerarControleExclusividade(dados.CodigoFilial, dados.OidUsuario, dbContext, transactionContext);

            // Same lookup as the validation rules, with the same product, branch and context
            // tuple.
            ItemFilialEstoque itemFilialEstoque = _ObterItemFilialEstoque((dados.CodigoProduto, dados.CodigoFilial, dbContext));

            //insere os dados presentes no body
            itemFilialEstoque.QuantidadeEstoqueMinimo = dados.QtdeEstoqueMinimo.GetValueOrDefault() > 0 ? dados.QtdeEstoqueMinimo.Value : itemFilialEstoque.QuantidadeEstoqueMinimo;

            // A null or zero value keeps the stored field. So QtdeEstoqueMaximo 0 passes the
            // validation comparisons, since HasValue is true, yet leaves the stored maximum
            // unchanged.
            itemFilialEstoque.QuantidadeEstoqueMaximo = dados.QtdeEstoqueMaximo.GetValueOrDefault() > 0 ? dados.QtdeEstoqueMaximo.Value : itemFilialEstoque.QuantidadeEstoqueMaximo;

            // The same keep-if-not-positive rule applies to the minimum purchase quantity.
            itemFilialEstoque.QuantidadeMinimaCompra = dados.QtdeMinimaCompra.GetValueOrDefault() > 0 ? dados.QtdeMinimaCompra.Value : itemFilialEstoque.QuantidadeMinimaCompra;

            // An empty or null delivery type keeps the stored one.
            itemFilialEstoque.TipoEntrega = !string.IsNullOrEmpty(dados.TipoEntrega) ? dados.TipoEntrega : itemFilialEstoque.TipoEntrega;

            dbContext.Update(itemFilialEstoque);

            // The record is saved before the log insert, which calls SaveChanges separately.
            dbContext.SaveChanges();


            // The changed branch code goes into Referencia. The log's own CodigoFilial field holds
            // the user's branch instead.
            _IncluirLog("PRODUTOCAD", "Alteração de filial - <" + dados.CodigoFilial + ">", dados, dbContext);
            controle.RemoverControleExclusividade(dados.CodigoFilial, dados.OidUsuario, dbContext, transactionContext);

            return new ResultadoOperacao<ItemFilialEstoqueOutput>()
            {
                Resultado = new ConversorFilialProdutoOutput().ConverterObjetoFilialProdutoEmFilialProdutoOutput(itemFilialEstoque, dbContext),
                Status = StatusOperacao.SUCESSO,
                Erro = null
            };
        }

        /// <summary>
        /// Builds a LogOperacao row with an Oid from GerarOid and a timestamp read from the
        /// database clock. It saves the row at once and returns true whenever no exception is
        /// thrown.
        /// </summary>
        public bool _IncluirLog(string Arquivo, string Referencia, AtualizarFilialProdutoInput dados, EnterpriseDBContext dbContext, string operacao = "")
        {
            int novoOid = new GerarOid().Executar<LogOperacao>(dbContext);
            LogOperacao logOperacao = new LogOperacao()
            {
                Oid = novoOid,
                NumeroOrdem = 0,
                Arquivo = Arquivo,
                Data = new ObterDataHoraBD().Executar(dbContext),
                UsuarioOid = dados.OidUsuario,
                CodigoOperacao = "A",
                Opcao = "API Enterprise/ Incluir - alterar - excluir produto via API",
                CodigoFilial = _ObterDadosUsuario((dados.OidUsuario, dbContext)).Resultado.CodigoFilial,
                NumeroDocumento = "",
                Referencia = Referencia,
                ClienteOid = 7,
                CodigoProduto = dados.CodigoProduto,
                Sistema = "API",
                HistoricoAlteracao = ""
            };

            dbContext.Add(logOperacao);
            dbContext.SaveChanges();

            return true;
        }
    }

    /// <summary>
    /// Request data for the update. The three JsonIgnore properties are skipped by Newtonsoft
    /// serialization, so they have to be assigned in code rather than read from the JSON body.
    /// </summary>
    public record AtualizarFilialProdutoInput
    {
        [JsonIgnore]
        public int OidUsuario { get; set; }

        [JsonIgnore]
        public string CodigoProduto { get; set; }
        [JsonIgnore]
        public string CodigoFilial { get; set; }
        /// <summary>
        /// Nullable quantities: an absent value skips the matching rules, and a value of 0 or less
        /// keeps the stored field when the update is applied.
        /// </summary>
        public decimal? QtdeEstoqueMinimo { get; set; }
        public decimal? QtdeEstoqueMaximo { get; set; }
        public decimal? QtdeMinimaCompra { get; set; }
        /// <summary>
        /// A comma-separated list of delivery codes, validated by ValidarTipoEntrega only when
        /// non-empty.
        /// </summary>
        public string TipoEntrega { get; set; }
    }

    /// <summary>
    /// Success payload holding the updated record as converted by ConversorFilialProdutoOutput.
    /// </summary>
    public record AtualizarFilialProdutoOutput
    {
        public ItemFilialEstoqueOutput FilialProduto { get; set; }
    }
}
