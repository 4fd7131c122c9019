/*
 * Updates the TipoFrete, the CodigoTransportadora or both on one Pedido within a transaction.
 * Executar validates that the number is positive and that the pedido exists, then applies only the
 * non-blank arguments and saves. If validation fails it returns an E000A error whose text embeds
 * the validation message, and the transaction is still committed. Any exception rolls back and is
 * converted by ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.DB;
using Enterprise.Validacoes;
using Enterprise.DB.TransactionContext;
using System;
using System.Linq;

namespace Enterprise.UseCases.Pedido
{
    public class AlterarTipoFreteETransportadoraPedido
    {
        public ResultadoOperacao<bool> Executar(int numeroPedido, string tipofrete, string codigotransportadora, EnterpriseDBContext dbContext)
        {
            TransactionContext transactionContext = new TransactionContext();
            try
            {
                transactionContext.BeginTransaction(dbContext);
                var resultadoValidacoes = _ExecutarValidacoes(numeroPedido, dbContext);
                var resultado = resultadoValidacoes.DadosValidos ? _ContinuarAposValidacoes(numeroPedido, tipofrete, codigotransportadora, dbContext) : new ResultadoOperacao<bool>
                {
                    Resultado = false,
                    Status = StatusOperacao.ERRO,
                    Erro = new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new Erros.ObterMensagemErro().Executar("E000A", new() { { "%mensagem", resultadoValidacoes.Mensagem } })
                    }
                };
                // Commit also runs on the validation-failure branch, where nothing has been
                // written.
                transactionContext.Commit();
                return resultado;
            }
            catch (Exception e)
            {
                transactionContext.Rollback();
                return ObterResultadoOperacaoParaExcecao<bool>.Obter(e);
            }

        }

        private ResultadoValidacao<int> _ExecutarValidacoes(int numeroPedido, EnterpriseDBContext dbContext)
        {
            // The pipeline is seeded with 0, but the checks do not use that value; they close over
            // numeroPedido and dbContext instead.
            return new PipelineValidacoes<int>(0)
                .Adicionar(_ => numeroPedido > 0, $"O numeroPedido deve ser maior que 0.")
                .Adicionar(_ => _ObterPedido((numeroPedido, dbContext)) is not null, $"Pedido não encontrado para o numeroPedido [{numeroPedido}].")
                .Executar();
        }

        public ResultadoOperacao<bool> _ContinuarAposValidacoes(int numeroPedido, string tipofrete, string codigotransportadora, EnterpriseDBContext dbContext)
        {
            var pedido = _ObterPedido((numeroPedido, dbContext));
            
            // Null, empty or whitespace arguments keep the stored value. For example, with
            // tipofrete "  " and codigotransportadora "X", only CodigoTransportadora changes.
            if (!string.IsNullOrWhiteSpace(tipofrete))
            {
                pedido.TipoFrete = tipofrete;
            }
                        
            if (!string.IsNullOrWhiteSpace(codigotransportadora))
            {
                pedido.CodigoTransportadora = codigotransportadora;
            }

            // Update and SaveChanges run even when both arguments were blank, so the pedido is
            // saved unchanged and SUCESSO is returned.
            dbContext.Update<Models.Pedido>(pedido);
            dbContext.SaveChanges();
            return new ResultadoOperacao<bool>()
            {
                Resultado = true,
                Status = StatusOperacao.SUCESSO
            };
        }

        /// <summary>
        /// This is the same lookup that validation uses. SingleOrDefault gives null for no match
        /// and throws on more than one, and that exception lands in the catch in Executar.
        /// </summary>
        private Func<(int numeroPedido, EnterpriseDBContext dbContext), Models.Pedido> _ObterPedido = new MemoizeOneArgument<(int numeroPedido, EnterpriseDBContext dbContext), Models.Pedido>(
            input => input.dbContext.Pedidos.Where(x => x.NumeroPedido == input.numeroPedido).SingleOrDefault()
        ).Memoize();

    }
}
