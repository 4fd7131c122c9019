/*
 * Deletes one packaging row of a product (a VolumeProduto whose product code matches and whose
 * Identificacao equals the given barcode) inside a transaction, and records an operation log
 * entry. Executar opens the transaction and runs _ExecutarValidacoes. Only when validation passes
 * does it call _ContinuarAposValidacoes, which takes the product's exclusivity control, removes
 * the row, logs through _IncluirLog and releases the control. Both outcomes commit, and an
 * exception rolls back and becomes an error result. The packaging lookup is called with the same
 * product, barcode and context tuple during validation and during deletion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.UseCases.Usuario;
using Enterprise.Utils;
using Enterprise.UseCases.Produto.Contratos;
using Enterprise.Validacoes;
using Newtonsoft.Json;
using Enterprise.UseCases.Produto.Utils;

namespace Enterprise.UseCases.Produto
{
    /// <summary>
    /// JsonIgnore keeps Newtonsoft from reading or writing these three values, so the caller must
    /// set them in code before Executar.
    /// </summary>
    public record DeletarEmbalagemProdutoInput
    {
        [JsonIgnore]public string CodigoProduto { get; set; }
        [JsonIgnore]public string CodigoDeBarras { get; set; }
        [JsonIgnore]public int OidUsuario { get; set; }
    };

    public class DeletarEmbalagemProduto
    {
        public ResultadoOperacao<GenericDeletarOutput> Executar(DeletarEmbalagemProdutoInput dados,
            EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);

                var validacoes = _ExecutarValidacoes(dados, dbContext);                
                // On a validation failure, the pipeline's message is inserted into error E000A
                // through the %mensagem placeholder, and Resultado stays null.
                var resultado = validacoes.DadosValidos            
                                ? _ContinuarAposValidacoes(dados, dbContext, transactionContext)
                                : new ResultadoOperacao<GenericDeletarOutput>
                                {
                                    Resultado = null,
                                    Status = StatusOperacao.ERRO,
                                    Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validacoes.Mensagem } }) }
                                };
               
                // Commit also runs on the validation-failure branch, closing the transaction
                // opened above before the error result is returned.
                transactionContext.Commit();

                return  resultado;
            }
            catch (Exception e)
            {
                // An exception anywhere in validation, deletion, logging or commit rolls back the
                // transaction and is returned as an error result instead of propagating.
                transactionContext.Rollback();
               
                return ObterResultadoOperacaoParaExcecao<GenericDeletarOutput>.Obter(e);
            }
        }

        public ResultadoValidacao<DeletarEmbalagemProdutoInput> _ExecutarValidacoes(DeletarEmbalagemProdutoInput dados, EnterpriseDBContext dbContext)
        {
            // The product-existence check runs eagerly here, before the pipeline is built. The
            // first rule only inspects its result and treats null, a non-success status or a false
            // Resultado as "not found".
            var validarExistenciaProduto = new ValidarExistenciaProduto().Executar(dados.CodigoProduto, dbContext);

            // The rules require an existing product and a true result from the exclusivity check,
            // which otherwise reports the packaging as in use. They also require a matching
            // packaging row; SingleOrDefault returns null when none matches and throws when two
            // match, and Executar turns that throw into an error result.
            return new PipelineValidacoes<DeletarEmbalagemProdutoInput>(dados)
            .Adicionar(_ =>
                validarExistenciaProduto != null && validarExistenciaProduto.Status == StatusOperacao.SUCESSO && validarExistenciaProduto.Resultado, "Produto não encontrado para o codigo (" + dados.CodigoProduto + ") informado.")
            
            .Adicionar(_ => new ControleDeExclusividadeProduto().VerificarControleExclusividade(dados.CodigoProduto, dbContext), _ => "Embalagem do Produto [" + dados.CodigoProduto + "] está em uso.")
            .Adicionar(_ => _ObterEmbalagem((dados.CodigoProduto, dados.CodigoDeBarras, dbContext)) != null, _ => $"Embalagem [{dados.CodigoDeBarras}] do produto [{dados.CodigoProduto}] não encontrada.")
            .Executar();
        }

        public ResultadoOperacao<GenericDeletarOutput> _ContinuarAposValidacoes(DeletarEmbalagemProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // The control is generated before the delete and removed after the log with the same
            // product code and user Oid, so the product stays reserved while the row is changed.
            var controleProduto = new ControleDeExclusividadeProduto();
            controleProduto.GerarControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);

            var embalagemProduto = _ObterEmbalagem((dados.CodigoProduto, dados.CodigoDeBarras, dbContext));

            dbContext.Remove(embalagemProduto);
            // The delete is saved before the log entry, and both are saved within the transaction
            // begun in Executar.
            dbContext.SaveChanges();

            _IncluirLog("PRODUTOCAD", " Exclusão de embalagem <" + dados.CodigoDeBarras + ">", dados, dbContext, "E");
            controleProduto.RemoverControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);

            return new ResultadoOperacao<GenericDeletarOutput>() { Resultado = new GenericDeletarOutput() { Excluido = true }, Erro = null, Status = StatusOperacao.SUCESSO };
        }

        /// <summary>
        /// Builds and saves a LogOperacao with a new Oid from GerarOid and the database's date and
        /// time. Referencia names the barcode, CodigoOperacao is fixed to "E", and the branch code
        /// comes from the acting user's data, whose Resultado must be non-null. Returns true after
        /// saving.
        /// </summary>
        public bool _IncluirLog(string Arquivo, string Referencia, DeletarEmbalagemProdutoInput dados, EnterpriseDBContext dbContext, string operacao = "")
        {
            var newOid = new GerarOid().Executar<LogOperacao>(dbContext);

            string Referenc = "Exclusão da embalagem - <" + dados.CodigoDeBarras + ">.";

            var log = new LogOperacao
            {
                Oid = newOid,
                NumeroOrdem = 0,
                Arquivo = Arquivo,
                Data = new ObterDataHoraBD().Executar(dbContext),
                UsuarioOid = dados.OidUsuario,
                CodigoOperacao = "E",
                Opcao = "API Enterprise/ Incluir - alterar - excluir produto via API",
                CodigoFilial = _ObterDadosUsuario((dados.OidUsuario, dbContext)).Resultado.CodigoFilial,
                NumeroDocumento = "",
                Referencia = Referenc,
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
        /// Finds the packaging by product code and Identificacao through MemoizeOneArgument, taking
        /// the whole tuple, including the context instance, as its single argument.
        /// </summary>
        private Func<(string, string, EnterpriseDBContext), VolumeProduto> _ObterEmbalagem = new MemoizeOneArgument<(string, string, EnterpriseDBContext), VolumeProduto>(input =>
       input.Item3.VolumesProdutos
            .Where(x => x.CodigoProduto == input.Item1 && x.Identificacao == input.Item2)
            .SingleOrDefault()).Memoize();

        /// <summary>
        /// Fetches the acting user's data, which is used only for the log's branch code, wrapped
        /// the same way and keyed by user Oid and context.
        /// </summary>
        public Func<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>> _ObterDadosUsuario = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>>(input =>
          new ObterDadosUsuario().Executar(input.Item1, input.Item2)).Memoize();
    }
}
