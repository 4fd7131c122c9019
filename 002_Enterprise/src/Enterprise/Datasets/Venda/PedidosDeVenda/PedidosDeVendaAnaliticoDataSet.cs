/*
 * Builds the detailed sales order report as one flat row per order item. It runs one query for the
 * filtered orders, ordered by salesperson, branch and order number. For each order it then runs
 * two queries, one for the items and one for the payment forecasts, binding the same branch and
 * order number to both. The forecasts become a single installments text, and every item row also
 * carries a running total of order values. The resulting rows are stored in Dados.
 */
using System.Data;
using Enterprise.DB;
using Enterprise.Datasets.Lib;
using Enterprise.Validacoes;

namespace Enterprise.Datasets.Venda.PedidosDeVenda;

[Relatorio("R0027")]
public class PedidosDeVendaAnaliticoDataSet(
    EnterpriseDBContext dbContext,
    FiltrosPedidosDeVenda filtros,
    ParametrosImutaveis parametrosImutaveis
)
    : PedidosDeVendaDataSet(dbContext, filtros, parametrosImutaveis)
{
    protected override ResultadoOperacao<PedidosDeVendaDataSet> ProcessarDadosRelatorio()
    {
        var registros = new List<ObjetoFinalPedidosDeVenda>();
        // Running sum of VALPED over the orders processed so far. It is added once per order, not
        // once per item.
        var valorSumTotal = 0m;
        // The WHERE clause comes from the base filters. The ORDER BY decides the sequence in which
        // the running total grows.
        var consultaPedidos =
            ObterConsultaBase()
            + Environment.NewLine
            + CondicoesDaConsulta()
            + Environment.NewLine
            + @"ORDER BY CODVEND, FILIAL, NUMPED";
        // Each result row is a dictionary keyed by column name. A missing or null column becomes
        // "", 0 or null through the base helpers.
        var resultadoPedidos = ExecutarSQL
            .DictAsObject(consultaPedidos, dbContext, null)
            .Select(row => new
            {
                Filial = GetStringValue(row, "FILIAl"),
                NumeroPedido = GetIntValue(row, "NUMPED"),
                NomeCliente = GetStringValue(row, "NOME_CLIENTE"),
                CodigoVendedor = GetStringValue(row, "CODVEND"),
                NomeVendedor = GetStringValue(row, "NOME_VENDEDOR"),
                NomeTpo = GetStringValue(row, "NOME_TPO"),
                ValorPedido = GetDecimalValue(row, "VALPED"),
                Oberservacao = GetStringValue(row, "OBS"),
                DataPedido = GetDateTimeValue(row, "DTPEDIDO"),
                PrevisaoEntrega = GetDateTimeValue(row, "DTPREVENT"),
            })
            .ToList();

        foreach (var pedido in resultadoPedidos)
        {
            // Updated before the order's items are emitted, so each row carries the cumulative sum
            // including its own order. For example, order values 100 and then 50 give rows with
            // 100 and then 150. An order with no items still adds to the sum but produces no rows.
            valorSumTotal = valorSumTotal + pedido.ValorPedido;
            // The item and forecast queries both bind @Filial and @NumeroPedido, so this one list
            // serves both.
            var parametrosProdutos = new List<ParametroSQL>()
            {
                ParametroSQL.Criar("@Filial", pedido.Filial),
                ParametroSQL.Criar("@NumeroPedido", pedido.NumeroPedido),
            };

            var consultaProdutos = ObterConsultaProduto();
            // Issued once per order returned by the first query.
            var resultadoProdutos = ExecutarSQL
                .DictAsObject(consultaProdutos, dbContext, parametrosProdutos)
                .Select(row => new
                {
                    CodigoProduto = GetStringValue(row, "CODPRO"),
                    Referencia = GetStringValue(row, "CODINTERNO"),
                    Unidade = GetStringValue(row, "UNID"),
                    Descricao = GetStringValue(row, "DESCR"),
                    DescricaoLonga = GetStringValue(row, "DESCRICAOLONGA"),
                    QuantidadePedido = GetDecimalValue(row, "QUANT"),
                    QuantidadeEntregue = GetDecimalValue(row, "QUANTENT"),
                    QuantidadeEntregar = GetDecimalValue(row, "QUANTIDADE_ENTREGAR"),
                    ValorUnitario = GetDecimalValue(row, "PRECO"),
                    ValorTotalProduto = GetDecimalValue(row, "VALOR_TOTAL"),
                })
                .ToList();

            var consultaPrevisoes = ObterPrevisoes();
            var resultadoPrevisoes = ExecutarSQL
                .DictAsObject(consultaPrevisoes, dbContext, parametrosProdutos)
                .Select(row => new
                {
                    DataPrevisto = GetDateTimeValue(row, "DTPREV"),
                    ValorPrevisto = GetDecimalValue(row, "VALPREV"),
                })
                .ToList();

            var parcelasTexto = new List<string>();
            // Installments are numbered from 1, in the order the forecast query returns them.
            var numeroParcela = 1;
            foreach (var previsao in resultadoPrevisoes)
            {
                // Produces the number with two digits, the date as dd/MM/yyyy and the value in N2
                // format, whose separators follow the current culture.
                parcelasTexto.Add(
                    $"Parcela {numeroParcela:D2} - {previsao.DataPrevisto:dd/MM/yyyy} - R$ {previsao.ValorPrevisto:N2}"
                );
                numeroParcela++;
            }

            // Empty when the order has no forecasts. Otherwise the same text is repeated on every
            // item row of that order.
            string descricaoParcelas = string.Join(" | ", parcelasTexto);

            foreach (var produto in resultadoProdutos)
            {
                // The order header is copied into each item's row. Descricao takes the long
                // description only when the filter value is exactly "S"; any other value,
                // including empty, keeps the short DESCR.
                var registro = new ObjetoFinalPedidosDeVenda
                {
                    // Informações do Pedido
                    Filial = pedido.Filial,
                    NumeroPedido = pedido.NumeroPedido,
                    NomeCliente = pedido.NomeCliente,
                    CodigoVendedor = pedido.CodigoVendedor,
                    NomeVendedor = pedido.NomeVendedor,
                    NomeTpo = pedido.NomeTpo,
                    Oberservacao = pedido.Oberservacao,
                    ValorTotal = valorSumTotal,
                    ValorPedido = pedido.ValorPedido,
                    DataPedido = pedido.DataPedido,
                    PrevisaoEntrega = pedido.PrevisaoEntrega,

                    // Informações do Produto
                    CodigoProduto = produto.CodigoProduto,
                    Referencia = produto.Referencia,
                    Unidade = produto.Unidade,
                    Descricao =
                        ImprimirDescricaoLonga.Valor == "S"
                            ? produto.DescricaoLonga
                            : produto.Descricao,
                    QuantidadePedido = produto.QuantidadePedido,
                    QuantidadeEntregue = produto.QuantidadeEntregue,
                    QuantidadeEntregar = produto.QuantidadeEntregar,
                    ValorUnitario = produto.ValorUnitario,
                    DescricaoParcela = descricaoParcelas,
                };
                registros.Add(registro);
            }
        }
        // ImprimirDescricaoLonga is dereferenced for every item, so _InicializaFiltros must have
        // run before this method.
        Dados = registros;
        return ResultadoOperacao<PedidosDeVendaDataSet>.Sucesso(this);
    }

    /// <summary>
    /// Flat report row that repeats the order header fields next to one item's fields.
    /// </summary>
    public sealed class ObjetoFinalPedidosDeVenda
    {
        // Informações do Pedido
        public string? Filial { get; set; }
        public int NumeroPedido { get; set; }
        public string? NomeCliente { get; set; }
        public string? CodigoVendedor { get; set; }
        public string? NomeVendedor { get; set; }
        public string? NomeTpo { get; set; }
        public string? Oberservacao { get; set; }
        /// <summary>
        /// Cumulative total of order values up to and including this row's order, not the report's
        /// grand total.
        /// </summary>
        public decimal ValorTotal { get; set; }
        public decimal ValorPedido { get; set; }
        public DateTime? DataPedido { get; set; }
        public DateTime? PrevisaoEntrega { get; set; }

        // Informações do Produto
        public string? CodigoProduto { get; set; }
        public string? Descricao { get; set; }
        public decimal QuantidadePedido { get; set; }
        public decimal QuantidadeEntregue { get; set; }
        public decimal QuantidadeEntregar { get; set; }

        // Parcela da Previsão
        public int Parcela { get; set; }
        public decimal ValorUnitario { get; set; }

        // Informações da Previsão
        public DateTime? DataPrevisto { get; set; }
        public decimal ValorPrevisto { get; set; }

        // Informações Adicionais
        public string? Unidade { get; set; }
        public string? Referencia { get; set; }
        public string? DescricaoParcela { get; set; }
    }
}
