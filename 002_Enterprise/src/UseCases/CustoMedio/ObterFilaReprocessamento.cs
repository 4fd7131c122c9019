/*
 * Lists the pending average-cost recalculation log entries as a queue for reprocessing. Executar
 * runs the query and turns any exception into a failure result. The query keeps log rows whose
 * TipoRecalculo is null or zero. Each row is left-joined by order number to an entry invoice when
 * Tipo is "E", or to an exit invoice when it is "S", and then to the matching person. The rows are
 * projected into OutputItem records, sorted by Data and then CodigoProduto.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Microsoft.EntityFrameworkCore;
using System;
using System.Linq;

namespace Enterprise.UseCases.CustoMedio
{
    public class ObterFilaReprocessamento : IObterFilaReprocessamento
    {
        public ResultadoOperacao<Output> Executar(EnterpriseDBContext dbContext)
        {
            try
            {

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(dbContext));
            }
            catch (Exception ex)
            {

                // Any exception, database errors included, is returned as a failure result instead
                // of being thrown to the caller.
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        private static Output _ContinuarAposValidacoes(EnterpriseDBContext dbContext)
        {
            // Each join key pairs the constant "E" or "S" with the log row's Tipo, so at most one
            // invoice join can match a row. The person is the entry invoice's supplier for "E"
            // rows and the exit invoice's client otherwise. All three joins are left joins, so a
            // row with no match is kept with null fields.
            var itens = (from a in dbContext.LogsRecalculosCustoMedioOnline
                         join b in dbContext.NotasFiscaisEntradas
                       on new { NumeroOrdem = a.NumeroOrdem.Value, Tipo = a.Tipo } equals new { NumeroOrdem = b.NumeroOrdem, Tipo = "E" } into notaEntrada
                         from NotaFiscalEntrada in notaEntrada.DefaultIfEmpty()
                         join c in dbContext.NotasFiscaisSaidas
                           on new { NumeroOrdem = a.NumeroOrdem.Value, Tipo = a.Tipo } equals new { NumeroOrdem = c.NumeroOrdem, Tipo = "S" } into notaSaida
                         from NotaFiscalSaida in notaSaida.DefaultIfEmpty()
                         join d in dbContext.Pessoas on (a.Tipo == "E" ? NotaFiscalEntrada.OidFornecedor : NotaFiscalSaida.CodigoCliente) equals d.Oid into fornecedor
                         from Pessoa in fornecedor.DefaultIfEmpty()
                         where a.TipoRecalculo == null || a.TipoRecalculo == 0
                         select new OutputItem()
                         {
                             // NotaFiscal trims the number and appends the series, so "123  " with
                             // series "1" becomes "123/1", and a blank number gives null.
                             // CodigoNomeTpo reads the first TPO whose HierarquiaNumero equals the
                             // invoice's TPO and formats it as "Codigo-Nome".
                             Id = a.Id,
                             CodigoProduto = a.CodigoProduto,
                             Descricao = a.Produto.Complemento.DescricaoLonga,
                             CodigoFilial = a.CodigoFilial,
                             NumeroOrdem = a.NumeroOrdem,
                             NotaFiscal = !string.IsNullOrWhiteSpace(a.NumeroNota) ? a.NumeroNota.TrimEnd() + "/" + a.Serie : null,
                             Tpo = (a.Tipo == "E" ? NotaFiscalEntrada.TPO : NotaFiscalSaida.TPO),
                             CodigoNomeTpo = (a.Tipo == "E" ? dbContext.TPOs.Where(q => q.HierarquiaNumero == NotaFiscalEntrada.TPO).Select(q => q.Codigo.Trim() + "-" + q.Nome).First() :
                                                            dbContext.TPOs.Where(q => q.HierarquiaNumero == NotaFiscalSaida.TPO).Select(q => q.Codigo.Trim() + "-" + q.Nome).First()),
                             Tipo = a.Tipo,
                             FornecedorOid = Pessoa.Oid,
                             Fornecedor = Pessoa.Nome,
                             Data = a.Data,
                             InclusaoManual = a.InclusaoManual
                         })
                 .OrderBy(p => p.Data)
                 .ThenBy(p => p.CodigoProduto).ToList();

            // When no rows match, Itens is an empty list.
            return new Output
            {
                Itens = itens
            };
        }

        public record Output
        {
            public System.Collections.Generic.List<OutputItem> Itens { get; set; }
        }

        public record OutputItem
        {
            public int Id { get; set; }
            public string CodigoProduto { get; set; }
            public string Descricao { get; set; }
            public string CodigoFilial { get; set; }
            public int? NumeroOrdem { get; set; }
            public string NotaFiscal { get; set; }
            public string Tpo { get; set; }
            public string CodigoNomeTpo { get; set; }
            public string Tipo { get; set; }
            /// <summary>
            /// This is null when no person matched the invoice.
            /// </summary>
            public int? FornecedorOid { get; set; }
            public string Fornecedor { get; set; }
            public DateTime? Data { get; set; }
            public bool InclusaoManual { get; set; }

        }
    }
}
