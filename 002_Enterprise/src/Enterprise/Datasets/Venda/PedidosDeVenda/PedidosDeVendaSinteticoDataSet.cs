/*
 * Builds the data for a synthetic sales-order report. It joins the inherited base query and filter
 * conditions into one SQL statement. It then maps each returned row into an
 * ObjetoFinalPedidosDeVenda. The resulting list is stored in Dados, and the method returns a
 * success result that wraps this instance.
 */
using System;
using System.Linq;
using Enterprise.DB;
using Enterprise.Datasets.Lib;

namespace Enterprise.Datasets.Venda.PedidosDeVenda
{
    [Relatorio("R0028")]
    public class PedidosDeVendaSinteticoDataSet : PedidosDeVendaDataSet
    {
        #region Construtores
        /// <summary>
        /// Hands the context, filters and fixed parameters to the base class and adds no setup of
        /// its own.
        /// </summary>
        public PedidosDeVendaSinteticoDataSet(EnterpriseDBContext dbContext, FiltrosPedidosDeVenda filtros, ParametrosImutaveis parametrosImutaveis) : base(dbContext, filtros, parametrosImutaveis)
        {
        }
        #endregion

        #region Sobrecarga de Métodos
        protected override ResultadoOperacao<PedidosDeVendaDataSet> ProcessarDadosRelatorio()
        {
            // The newlines keep the condition clause and ORDER BY on separate lines from the base
            // query. Sorting by CODVEND first keeps each seller's orders together, then by branch
            // and order number.
            var sql = ObterConsultaBase() + System.Environment.NewLine +
                      CondicoesDaConsulta() + System.Environment.NewLine +
                      "ORDER BY CODVEND, FILIAL, NUMPED";

            // Each row is read by column name, and the typed getters convert values into the
            // object's properties.
            var dados = ExecutarSQL.DictAsObject(sql, dbContext)
                .Select(row => new ObjetoFinalPedidosDeVenda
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
                    PrevisaoEntrega = GetDateTimeValue(row, "DTPREVENT")
                })
                .ToList();

            // Replaces any earlier Dados with the list from this run.
            Dados = dados;

            // Has no failure branch of its own and always wraps this instance as the result.
            return ResultadoOperacao<PedidosDeVendaDataSet>.Sucesso(this);
        }

        /// <summary>
        /// One report line per order row returned by the query.
        /// </summary>
        public sealed class ObjetoFinalPedidosDeVenda
        {
            public string Filial { get; set; }
            public int NumeroPedido { get; set; }
            public string NomeCliente { get; set; }
            public string CodigoVendedor { get; set; }
            public string NomeVendedor { get; set; }
            public string NomeTpo { get; set; }
            public string Oberservacao { get; set; }
            public decimal ValorTotal { get; set; }
            public decimal ValorPedido { get; set; }
            public DateTime? DataPedido { get; set; }
            public DateTime? PrevisaoEntrega { get; set; }
        }

        #endregion
    }
}
