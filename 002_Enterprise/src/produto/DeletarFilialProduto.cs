/*
 * Removes a product's stock record for one branch (an ItemFilialEstoque matched by product and
 * branch code) inside a transaction, and logs the removal. Executar opens the transaction and runs
 * _ExecutarValidacoes. Those rules require both codes, an existing product, a passing exclusivity
 * check, a stock row, and zero stock, ordered and reserved quantities. Only when they pass does
 * _ContinuarAposValidacoes take the exclusivity control, delete the row, write the log and release
 * the control. Both outcomes commit, and an exception rolls back and is converted into an error
 * result.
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
    /// JsonIgnore excludes all three values from Newtonsoft serialization, so they must be set in
    /// code before Executar is called.
    /// </summary>
    public record DeletarFilialProdutoInput
    {
        [JsonIgnore] public int OidUsuario { get; set; }
        [JsonIgnore] public string CodigoFilial { get; set; }
        [JsonIgnore] public string CodigoProduto { get; set; }
    }

    public class DeletarFilialProduto
    {
        public ResultadoOperacao<GenericDeletarOutput> Executar(DeletarFilialProdutoInput dados,
            EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            try
            {
                transactionContext.BeginTransaction(dbContext);
                var validacoes = _ExecutarValidacoes(dados, dbContext);                
                // On failure, the pipeline's message fills the %mensagem placeholder of error
                // E000A, and Resultado stays null.
                var resultado = validacoes.DadosValidos            
                                ? _ContinuarAposValidacoes(dados, dbContext, transactionContext)
                                : new ResultadoOperacao<GenericDeletarOutput>
                                {
                                    Resultado = null,
                                    Status = StatusOperacao.ERRO,
                                     Erro = new ErroSistema() { CodigoErro = "E000A", Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { { "%mensagem", validacoes.Mensagem } }) }
                                };
               
                // Commit runs for the validation-failure branch too, closing the transaction
                // before the error result is returned.
                transactionContext.Commit();

                return  resultado;
            }
            catch (Exception e)
            {
                // Any exception from validation, deletion, logging or commit rolls back the
                // transaction and is converted into an error result rather than rethrown.
                transactionContext.Rollback();
               
                return ObterResultadoOperacaoParaExcecao<GenericDeletarOutput>.Obter(e);
            }
        }

        public ResultadoValidacao<DeletarFilialProdutoInput> _ExecutarValidacoes(DeletarFilialProdutoInput dados, EnterpriseDBContext dbContext)
        {
            // Runs eagerly, before the pipeline exists. The product rule later fails on a null
            // result, a non-success status or a false Resultado.
            var validarExistenciaProduto = new ValidarExistenciaProduto().Executar(dados.CodigoProduto, dbContext);

            // Rule order: non-empty product and branch codes, an existing product, a true
            // exclusivity check (otherwise "in use"), then a stock row found by SingleOrDefault,
            // which throws if two rows share the same product and branch. Last come the three
            // zero-quantity checks for stock, supplier orders and reservations.
            return new PipelineValidacoes<DeletarFilialProdutoInput>(dados)
            .Adicionar(_ => !string.IsNullOrEmpty(dados.CodigoProduto), "Codigo Produto é obrigatório.")
            .Adicionar(_ => !string.IsNullOrEmpty(dados.CodigoFilial), "Codigo Filial é obrigatório.")
            .Adicionar(_ =>
                validarExistenciaProduto != null && validarExistenciaProduto.Status == StatusOperacao.SUCESSO && validarExistenciaProduto.Resultado, "Produto não encontrado para o codigo (" + dados.CodigoProduto + ") informado.")
            
            .Adicionar(_ => new ControleDeExclusividadeProduto().VerificarControleExclusividade(dados.CodigoProduto, dbContext), _ => "Filial para o produto [" + dados.CodigoProduto + "] está em uso.")
            .Adicionar(_ => _ObterItemFilialEstoque((dados.CodigoProduto, dados.CodigoFilial, dbContext)) != null, _ => $"Não foi encontrado registro na 'ItemFilEst' para Filial [{dados.CodigoFilial}] / produto [{dados.CodigoProduto}].")
            .Adicionar(_ => _ValidarQuantidadeEmEstoque(dados.CodigoProduto, dados.CodigoFilial, dbContext), "Para excluir este produto não deve existir quantidade em estoque.")
            .Adicionar(_ => _ValidarQuantidadeEmPedido(dados.CodigoProduto, dados.CodigoFilial, dbContext), "Para excluir este produto não deve possuir quantidade em pedido de fornecedor.")
            .Adicionar(_ => _ValidarQuantidadeEmReserva(dados.CodigoProduto, dados.CodigoFilial, dbContext), "Para excluir este produto não deve possuir quantidade em reserva.")
            .Executar();
        }

        /// <summary>
        /// Sums Quantidade plus QuantidadeEstoqueAntigo over every matching row. For example, 5 and
        /// -5 give 0 and pass, while 3 and 0 give 3 and fail, so the two columns can offset each
        /// other.
        /// </summary>
        private bool _ValidarQuantidadeEmEstoque(string CodigoProduto, string CodigoFilial, EnterpriseDBContext dbContext)
        {
            var itensFilialEstoque = dbContext.ItensFiliaisEstoque.Where(x => x.CodigoProduto == CodigoProduto && x.CodigoFilial == CodigoFilial);

            decimal total = itensFilialEstoque.Sum(x => x.Quantidade + x.QuantidadeEstoqueAntigo);
            // Decimal equality ignores scale, so 0.000 compares equal to 0 and to 0.00.
            return total == (decimal)0.000;
        }

        
        /// <summary>
        /// Reads only the first matching row's QuantidadePedido, whereas the stock rule sums every
        /// matching row.
        /// </summary>
        private bool _ValidarQuantidadeEmPedido(string CodigoProduto, string CodigoFilial, EnterpriseDBContext dbContext)
        {
            var itemFEst = dbContext.ItensFiliaisEstoque.Where(i => i.CodigoProduto == CodigoProduto && i.CodigoFilial == CodigoFilial).FirstOrDefault();
            return itemFEst.QuantidadePedido == (decimal)0.000;
        }

        
        /// <summary>
        /// Like the order check, this reads QuantidadeReservada from the first matching row only
        /// and passes only at exactly zero.
        /// </summary>
        private bool _ValidarQuantidadeEmReserva(string CodigoProduto, string CodigoFilial, EnterpriseDBContext dbContext)
        {
            var itemFEst = dbContext.ItensFiliaisEstoque.Where(i => i.CodigoProduto == CodigoProduto && i.CodigoFilial == CodigoFilial).FirstOrDefault();
            return itemFEst.QuantidadeReservada == (decimal)0.000;
        }

        public ResultadoOperacao<GenericDeletarOutput> _ContinuarAposValidacoes(DeletarFilialProdutoInput dados, EnterpriseDBContext dbContext, ITransactionContext transactionContext)
        {
            // The exclusivity control is taken before the delete and released after the log, using
            // the same product code and user Oid.
            var controleProduto = new ControleDeExclusividadeProduto();
            controleProduto.GerarControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);
            var itemFilEst = _ObterItemFilialEstoque((dados.CodigoProduto, dados.CodigoFilial, dbContext));

            // Removes the same product and branch row that validation looked up, and saves the
            // removal before the log entry within the transaction opened in Executar.
            dbContext.Remove(itemFilEst);
            dbContext.SaveChanges();

            _IncluirLog("PRODUTOCAD", " Exclusão da filial <" + dados.CodigoFilial + ">", dados, dbContext, "E");
            controleProduto.RemoverControleExclusividade(dados.CodigoProduto, dados.OidUsuario, dbContext, transactionContext);

            return new ResultadoOperacao<GenericDeletarOutput>() { Resultado = new GenericDeletarOutput() { Excluido = true }, Erro = null, Status = StatusOperacao.SUCESSO };
        }

        /// <summary>
        /// Saves a LogOperacao with a new Oid and the database clock time. Referencia names the
        /// product code, not the branch being removed, and CodigoFilial holds the acting user's
        /// branch from _ObterDadosUsuario, not dados.CodigoFilial. CodigoOperacao is fixed to "E",
        /// and the method returns true after SaveChanges.
        /// </summary>
        public bool _IncluirLog(string Arquivo, string Referencia, DeletarFilialProdutoInput dados, EnterpriseDBContext dbContext, string operacao = "")
        {
            var newOid = new GerarOid().Executar<LogOperacao>(dbContext);

            string Referenc = "Exclusão do produto <" + dados.CodigoProduto + ">";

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
        /// Looks up the stock row by product and branch code through MemoizeOneArgument, taking the
        /// full tuple, context included, as its argument. Returns null when no row matches.
        /// </summary>
        private Func<(string, string, EnterpriseDBContext), ItemFilialEstoque> _ObterItemFilialEstoque = new MemoizeOneArgument<(string, string, EnterpriseDBContext), ItemFilialEstoque>(input =>
       input.Item3.ItensFiliaisEstoque
            .Where(i => i.CodigoProduto == input.Item1 && i.CodigoFilial == input.Item2)
            .SingleOrDefault()).Memoize();

        /// <summary>
        /// Fetches the acting user's data for the log's branch code, wrapped the same way and keyed
        /// by user Oid and context.
        /// </summary>
        public Func<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>> _ObterDadosUsuario = new MemoizeOneArgument<(int, EnterpriseDBContext), ResultadoOperacao<ObterDadosUsuarioOutput>>(input =>
          new ObterDadosUsuario().Executar(input.Item1, input.Item2)).Memoize();
    }
}
