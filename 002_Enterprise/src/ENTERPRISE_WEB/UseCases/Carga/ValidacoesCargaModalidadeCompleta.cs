/*
 * Decides which branch an order item still has to be loaded and invoiced from, and provides
 * smaller checks used alongside that decision. ObterFilialAguardandoCarga reads the item's pickup,
 * transfer and order branches and checks the passed-in invoiced rows to see which of them already
 * invoiced the item. Before moving to a later branch, it calls _ConfirmadoNoDestino to require
 * that the earlier leg's note was confirmed at its destination. An empty string means nothing is
 * pending. The other helpers check that a branch code exists, classify an item as direct or
 * transfer billing, and look up a branch flag through its own SQL connection.
 */
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Carga
{
    using Pedido = Enterprise.Models.Pedido;
    internal static class ValidacoesCargaModalidadeCompleta
    {
        public const string TIPO_FATURAMENTO_DIRETO = "DIRETO";
        public const string TIPO_FATURAMENTO_TRANSFERENCIA = "TRANSFERENCIA";

        public static bool ValidarFilialDaCargaExiste(string filialDaCarga, EnterpriseDBContext dbContext)
        {
            return dbContext.Filiais.Any(f => f.CodigoFilial == filialDaCarga);
        }

        public static string ObterTipoFaturamentoItem(ItemPedido item)
        {
            // Any non-blank FilialTransferencia makes the item transfer-billed; null, empty or
            // whitespace-only values give DIRETO.
            if (!string.IsNullOrWhiteSpace(item.FilialTransferencia))
            {
                return TIPO_FATURAMENTO_TRANSFERENCIA;
            }
            return TIPO_FATURAMENTO_DIRETO;
        }

        public static bool FilialEhCentroDeDistribuicao(int oidFilial, EnterpriseDBContext dbContext)
        {
            // Opens a second connection built from the context's connection string instead of
            // reusing the context's own connection. The result is true when at least one row
            // matches, and the flag value is compared without regard to case through UPPER.
            using (SqlConnection sqlConnection = new SqlConnection(dbContext.Database.GetDbConnection().ConnectionString))
            {
                sqlConnection.Open();
                using (SqlCommand sqlCommand = new SqlCommand(
                    "SELECT 1 FROM ADITIVO WHERE RITEM = @oidFilial AND RDEFINICAO = 26804 AND UPPER(SVALOR) = 'S'",
                    sqlConnection))
                {
                    sqlCommand.Parameters.AddWithValue("@oidFilial", oidFilial);
                    using (SqlDataReader sqlDataReader = sqlCommand.ExecuteReader())
                    {
                        return sqlDataReader.HasRows;
                    }
                }
            }
        }

        private static bool _ConfirmadoNoDestino(int? numeroOrdem, EnterpriseDBContext dbContext)
        {
            // Null or values up to 7 count as unconfirmed without touching the database, the same
            // cutoff used for NumeroCarga in the invoiced checks below.
            if (numeroOrdem == null || numeroOrdem <= 7)
                return false;

            var nfConfirmada = dbContext.NotasFiscaisEntradas
                .Any(nf => nf.NumeroOrdem == numeroOrdem &&
                           (nf.Atualizado ?? false));

            var itensConfirmados = dbContext.ItensNotasFiscaisEntradas
                .Any(it => it.NumeroOrdem == numeroOrdem &&
                           (it.EstoqueAtualizado ?? false));

            // The two queries are independent and match only on the order number: the header must
            // be marked updated and at least one item must have stock updated.
            return nfConfirmada && itensConfirmados;
        }

        public static string ObterFilialAguardandoCarga(ItemPedido itemPedidoBanco, Pedido pedidoBanco, List<ItemFaturado> itensFaturadosDoPedido, EnterpriseDBContext dbContext)
        {
            // Any positive SituacaoFaturamento ends evaluation with an empty string before any
            // branch is examined.
            if (itemPedidoBanco.SituacaoFaturamento > 0)
            {
                return "";
            }

            string filialPedido = pedidoBanco.Filial;
            string filialRetirada = itemPedidoBanco.CodigoFilialRetirada;
            string filialTransferencia = itemPedidoBanco.FilialTransferencia;
            decimal faturamentoDireto = itemPedidoBanco.FaturamentoDireto ?? 0;
            int? nfRetiradaItem = itemPedidoBanco.NumeroOrdemNotaFiscalRetiradaItem;
            int? nfTransferencia = itemPedidoBanco.NumeroOrdemNotaFiscalTransferencia;

            // A branch counts as invoiced for this item only if a row has the same item number,
            // that branch code and NumeroCarga above 7. A blank branch code yields false without
            // scanning the list.
            bool faturadoFilialRetirada = !string.IsNullOrWhiteSpace(filialRetirada) &&
                                          itensFaturadosDoPedido.Any(f => f.Item == itemPedidoBanco.NumeroItem && f.CodigoFilial == filialRetirada && f.NumeroCarga > 7);

            bool faturadoFilialTransferencia = !string.IsNullOrWhiteSpace(filialTransferencia) &&
                                               itensFaturadosDoPedido.Any(f => f.Item == itemPedidoBanco.NumeroItem && f.CodigoFilial == filialTransferencia && f.NumeroCarga > 7);

            bool faturadoFilialPedido = !string.IsNullOrWhiteSpace(filialPedido) &&
                                   itensFaturadosDoPedido.Any(f => f.Item == itemPedidoBanco.NumeroItem && f.CodigoFilial == filialPedido && f.NumeroCarga > 7);

            // 1. Caso do filial retirada não definido no ITEM
            if (string.IsNullOrWhiteSpace(filialRetirada) && !faturadoFilialPedido)
            {
                // No caso de item com filial retirada vazio, o item vai para filial do pedido
                return filialPedido;
            }

            // 2. Filial de retirada definida, mas não faturado nela
            if (!string.IsNullOrWhiteSpace(filialRetirada) && !faturadoFilialRetirada)
            {
                // The pickup leg is checked first, so no later branch is returned until the pickup
                // branch has invoiced the item.
                return filialRetirada;
            }

            // 3. Faturamento via transferência, já faturou filial de retirada, com NF confirmada no destino, mas sem nota da filial de transferência
            if (!string.IsNullOrWhiteSpace(filialTransferencia) && faturadoFilialRetirada && _ConfirmadoNoDestino(nfRetiradaItem, dbContext) && !faturadoFilialTransferencia)
            {
                // Example: pickup invoiced, its note confirmed, and transfer branch not invoiced
                // returns the transfer branch.
                return filialTransferencia;
            }

            // 4. Sem filial transferência, com filial retirada faturada e NF confirmada no destino, mas sem nota da filial pedido
            if (faturamentoDireto == 0 && string.IsNullOrWhiteSpace(filialTransferencia) && faturadoFilialRetirada && _ConfirmadoNoDestino(nfRetiradaItem, dbContext) && !faturadoFilialPedido)
            {
                // A nonzero FaturamentoDireto skips this case and the next one, so such an item
                // yields an empty string once the pickup branch has invoiced it.
                return filialPedido;
            }

            // 5. Com filial transferência faturada e NF confirmada no destino, mas sem nota da filial pedido
            if (faturamentoDireto == 0 && !string.IsNullOrWhiteSpace(filialTransferencia) && faturadoFilialTransferencia && _ConfirmadoNoDestino(nfTransferencia, dbContext) && !faturadoFilialPedido)
            {
                return filialPedido;
            }

            // This is reached, for example, when the pickup branch invoiced the item but its note
            // is not yet confirmed, or when the pickup branch is blank and the order branch
            // already invoiced the item.
            return "";
        }
    }
}
