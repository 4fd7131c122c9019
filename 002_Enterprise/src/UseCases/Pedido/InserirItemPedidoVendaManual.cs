/*
 * Adds one order item row to ITEMCLICAD inside a transaction and reports the item number the order
 * ends up with. Executar opens the transaction and builds a single INSERT statement. Text fields
 * go through numbered placeholders collected in a list, while numbers and dates are written
 * straight into the SQL. EF Core runs the statement with that list, the highest NumeroItem for the
 * same order is read back, and the transaction commits. Any exception along the way rolls the
 * transaction back and becomes a failure result instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Globalization;
using Enterprise.DB;
using Enterprise.DB.TransactionContext;
using Enterprise.Models;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Pedido
{
    /// <summary>
    /// Holds no fields, so one instance can serve many calls. Each call to Executar builds its own
    /// parameter list and statement.
    /// </summary>
    public class InserirItemPedidoVendaManual
    {
        /// <summary>
        /// The ItemPedido supplies every inserted value, and its NumeroPedido also selects which
        /// order's items are read back. A null ItemPedido throws inside the try, so it ends as a
        /// rolled-back failure result.
        /// </summary>
        public record Input
        {
            public ItemPedido ItemPedido { get; set; }
        }

        /// <summary>
        /// NumeroItem is not returned by the INSERT itself. It is the maximum item number queried
        /// for the order after the insert.
        /// </summary>
        public record Output
        {
            public int NumeroItem { get; set; }
        }

        /// <summary>
        /// Turns null into an empty string, so text columns receive '' rather than SQL NULL. For
        /// example, a null Observacao is stored as an empty string.
        /// </summary>
        private static string Texto(object valor)
        {
            return valor?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Adds the value to the list and returns a placeholder holding its zero-based index. With
        /// an empty list the first call yields "{0}" and the next "{1}". Because adding and
        /// numbering happen together, each placeholder always points at the value just added,
        /// whatever order the calls run in.
        /// </summary>
        private static string Parametro(List<object> parametros, object valor)
        {
            parametros.Add(valor);
            return "{" + (parametros.Count - 1).ToString(CultureInfo.InvariantCulture) + "}";
        }

        /// <summary>
        /// Runs all the steps in one transaction it begins itself. The caller supplies the context
        /// and the transaction wrapper but must not have begun the transaction already. The outcome
        /// is returned as a ResultadoOperacao, never thrown.
        /// </summary>
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, ITransactionContext transacao)
        {
            try
            {
                // Begins before any SQL runs, so the insert and the read-back query share one
                // transaction and one rollback.
                transacao.BeginTransaction(dbContext);

                // Receives values in the same order their placeholders are written into the
                // statement, which is what ExecuteSqlRaw uses to match {n} to the n-th value.
                List<object> parametros = new List<object>();
                StringBuilder sqlBuilder = new StringBuilder();
                // The column names and the VALUES entries are matched purely by position, so
                // adding or removing a column needs a value at the same spot. The item column
                // always receives a literal 0. Non-nullable numbers use invariant culture so
                // decimals keep a dot, as in 12.5 rather than 12,5. Null nullable numbers become
                // NULL. DataPrevisaoEntrega goes through CONVERT style 120 from a yyyy-MM-dd
                // HH:mm:ss string, while Validadenf is written as a plain quoted string in the
                // same format.
                sqlBuilder.Append("INSERT INTO ITEMCLICAD (")
                .Append("numped, codpro, dv, quant, unid, preco, valdesc, quantent, dtprevent, filial, numord, valoripi, aliqipi, ordprod, descunit, obs, numpedfil, situacao, ")
                .Append("filialcli, tipoentr, libquant, reserva, numcarga, perdesc, pendest, libest, novquanent, qtddisplib, precostx, tpa_cod, item, faconv, preconf, precocomp, ")
                .Append("quantdisp, quantped, descrate, quantcan, pendente, itemrelacionado, rcarenciaparcela, rdocplano, rdocentrada, fator1, fator2, ITEMSERVICO, filialretirada, ")
                .Append("filialtransferencia, faturamentodireto, mostruario, PRECOCOMIS, PLANOSEMJUROS, CODVEND, NUMPEDFILIAL, valentrada, fatoraux, sitfat, numordfat, numordret, ")
                .Append("numordtransf, itemselecionado, lotenf, validadenf, FlagEmit, garantiavenda, CMIPI, QUANTSOLICITADA, PaginaOrdemSeparacao, SequenciaOrdemSeparacao, TemSeguro, ")
                .Append("entregaexped, flagoferta, ItemFat, custoreposicao, PRECOTX, PRECOUNITORIG, ID_CLIENTECENTROCUSTO, PRECOCOMICMS, VALORICMS, FLAGCOMFAIXA, PERCCOM, PERCFAIXADESC, ")
                .Append("PERCFAIXADESCONTO, RCADASTROFAIXADESCONTO, PRECOOFERTA, VALORIPITX) VALUES (")
                .Append($"{input.ItemPedido.NumeroPedido}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.CodigoProduto))}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.DigitoVerificador))}, ")
                .Append($"{input.ItemPedido.Quantidade.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.Unidade))}, ")
                .Append($"{input.ItemPedido.Preco?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.ValorDesconto.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.QuantidadeEntregue.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{(input.ItemPedido.DataPrevisaoEntrega.HasValue ? "CONVERT(datetime, '" + input.ItemPedido.DataPrevisaoEntrega.Value.ToString("yyyy-MM-dd HH:mm:ss") + "', 120)" : "NULL")}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.CodigoFilial))}, ")
                .Append($"{input.ItemPedido.NumeroOrdem}, ")
                .Append($"{input.ItemPedido.ValorIPI.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.AliquotaIPI.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.OrdemProducao))}, ")
                .Append($"{input.ItemPedido.DescontoUnitario.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.Observacao))}, ")
                .Append($"{input.ItemPedido.NumeroPedidoTransferencia?.ToString() ?? "NULL"}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.Situacao))}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.FilialCliente))}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.TipoEntrega))}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.CodigoSenhaQuantidadeIndisponivel))}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.Reserva))}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.CodigoCarga))}, ")
                .Append($"{input.ItemPedido.PercentualDesconto.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.PendenteEstoque?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.Libest.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.QuantidadeEfetivaEntrega.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.QuantidadeDisponivelLiberada.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.Precostx?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.TpaCod))}, ")
                .Append("0, ") // Item
                .Append($"{input.ItemPedido.Faconv.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.Preconf?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.Precocomp?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.Quantdisp?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.Quantped?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.DescontoAcumuladoPorItem.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.Quantcan?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.Pendente?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.ItemRelacionado?.ToString() ?? "NULL"}, ")
                .Append($"{input.ItemPedido.CarenciaParcelaOid?.ToString() ?? "NULL"}, ")
                .Append($"{input.ItemPedido.Rdocplano?.ToString() ?? "NULL"}, ")
                .Append($"{input.ItemPedido.Rdocentrada?.ToString() ?? "NULL"}, ")
                .Append($"{input.ItemPedido.Fator1.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.Fator2.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.ItemServico?.ToString() ?? "NULL"}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.CodigoFilialRetirada))}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.FilialTransferencia))}, ")
                .Append($"{input.ItemPedido.FaturamentoDireto?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.Mostruario?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.Precocomis?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.Planosemjuros?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.CodigoVendedor))}, ")
                .Append($"{input.ItemPedido.Numpedfilial?.ToString() ?? "NULL"}, ")
                .Append($"{input.ItemPedido.Valentrada?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.Fatoraux?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.SituacaoFaturamento.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.NumeroOrdemNotaFiscalFaturamento?.ToString() ?? "NULL"}, ")
                .Append($"{input.ItemPedido.NumeroOrdemNotaFiscalRetiradaItem?.ToString() ?? "NULL"}, ")
                .Append($"{input.ItemPedido.NumeroOrdemNotaFiscalTransferencia?.ToString() ?? "NULL"}, ")
                .Append($"{input.ItemPedido.ItemSelecionado?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.Lotenf))}, ")
                .Append($"{(input.ItemPedido.Validadenf.HasValue ? "'" + input.ItemPedido.Validadenf.Value.ToString("yyyy-MM-dd HH:mm:ss") + "'" : "NULL")}, ")
                .Append($"{input.ItemPedido.FlagEmit?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.GarantiaVenda?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.Cmipi))}, ")
                .Append($"{input.ItemPedido.QuantidadeSolicitada?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.PaginaOrdemSeparacao?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.SequenciaOrdemSeparacao))}, ")
                .Append($"{input.ItemPedido.TemSeguro.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.Entregaexped))}, ")
                .Append($"{input.ItemPedido.Flagoferta?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{Parametro(parametros, Texto(input.ItemPedido.ItemFat))}, ")
                .Append($"{input.ItemPedido.CustoReposicao?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.PrecoSemTaxaFinanceira?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.PrecoTabela.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.ClienteCentroCustoId}, ")
                .Append($"{input.ItemPedido.PrecoUnitarioComIcms?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.ValorIcms?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.ComissionamentoFaixaDesconto.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.PercentualComissao.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.Percfaixadesc.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.Percfaixadesconto.ToString(CultureInfo.InvariantCulture)}, ")
                .Append($"{input.ItemPedido.CadastroFaixaDescontoOid}, ")
                .Append($"{input.ItemPedido.PrecoOferta?.ToString(CultureInfo.InvariantCulture) ?? "NULL"}, ")
                .Append($"{input.ItemPedido.Valoripitx?.ToString(CultureInfo.InvariantCulture) ?? "NULL"})");

                // The finished text still contains the {n} placeholders. The values stay in
                // parametros and are sent separately.
                string sql = sqlBuilder.ToString();

                // Uses the overload that takes a sequence of parameters, so each {n} is bound as a
                // database parameter for parametros[n]. The values are not formatted into the
                // text.
                dbContext.Database.ExecuteSqlRaw(sql, parametros);

                // Runs inside the still-open transaction, so it sees the new row. It returns the
                // largest NumeroItem stored for this order, which is taken as the number of the
                // item just inserted.
                int numeroItem = dbContext.ItensPedidos
                .Where(p => p.NumeroPedido == input.ItemPedido.NumeroPedido)
                .Max(p => p.NumeroItem);

                // Comes only after the read-back succeeds, so a failed query still undoes the
                // insert.
                transacao.Commit();

                return ResultadoOperacao<Output>.Sucesso(new Output { NumeroItem = numeroItem });
            }
            catch (Exception ex)
            {
                // Reached for any failure, whether from BeginTransaction, building the statement,
                // the INSERT, the query or Commit. Everything done in this transaction is undone.
                transacao.Rollback();

                // Converts the exception into a failure result, so callers check the returned
                // ResultadoOperacao rather than catching exceptions.
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }
    }
}
