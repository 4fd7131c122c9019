/*
 * Assigns sequential item numbers to a batch of order items and saves them inside the supplied
 * transaction. A process-wide lock covers the whole sequence: reading the current highest number,
 * numbering the items, saving and committing. Any exception rolls the transaction back and is
 * turned into an error result instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;

namespace Enterprise.UseCases.Pedido
{
    public class InserirItensPedidoVenda
    {
        private static readonly object _travaNumeracao = new object();

        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, DB.TransactionContext.ITransactionContext transacao)
        {
            // The static lock stops two calls in this process from reading the same maximum before
            // either of them has saved.
            lock (_travaNumeracao)
            {
            try
            { 
                transacao.BeginTransaction(dbContext);
                // A null or empty maximum, as on an empty table, counts as 0. For example, a
                // maximum of 41 gives 42, so three items get 42, 43 and 44.
                var ultimoNumero = ExecutarSQL.Dict("select max(item) as ultimo_pedido from ITEMCLICAD", dbContext).First()["ultimo_pedido"]
                    .Pipe(ultimo_numero_pedido => string.IsNullOrEmpty(ultimo_numero_pedido) ? 0 :int.Parse(ultimo_numero_pedido)) + 1;

                int x = ultimoNumero;
                foreach (var itemPedido in input.ItensPedido)
                {
                    itemPedido.NumeroItem = x;
                    x++;
                }

                dbContext.AddRange(input.ItensPedido);
                dbContext.SaveChanges();
                transacao.Commit();

                return ResultadoOperacao<Output>.Sucesso(new Output()
                {
                    NumerosItens = input.ItensPedido.Select(item => item.NumeroItem).ToList()
                });
            }
            catch (Exception ex)
            {
                transacao.Rollback();
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
            }
        }

        public record Input
        {
            public List<ItemPedido> ItensPedido { get; set; }
        }

        public record Output
        {
            public List<int> NumerosItens { get; set; }          
        }
    }
}
