/*
 * Finds a branch's output invoices whose products are flagged as service orders and reports, per
 * invoice, whether delivery is done or pending. Executar first runs the input through a validation
 * pipeline and returns a failure with error code E000A when a rule fails; only then does it build
 * and run the query. Any exception along the way also becomes a failed result. The query joins
 * invoice items to standard texts, billing complements, the newest dispatch history, dispatches
 * and orders. It then narrows them by each filled-in filter and by delivery status, and collapses
 * the rows to one item per invoice.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Enterprise.UseCases.MontagemMoveis
{
    public class ObterNotasFiscaisPendentesPrevisaoMontagem: IObterNotasFiscais
    {
        /// <summary>
        /// Filter criteria. Only CodigoFilial is required; any other field left null or blank is
        /// not applied to the query.
        /// </summary>
        public record Input
        {
            public string? CodigoFilial { get; set; }
            public int? NumeroPedido { get; set; }
            public string? CodigoServico { get; set; }
            public int? ClienteOid { get; set; }
            public DateTime? DataPrevisaoEntrega { get; set; }
            public string? NumeroNotaFiscal { get; set; }
            public string? SerieNotaFiscal { get; set; }
            /// <summary>
            /// Null is read as Todas when the query is built.
            /// </summary>
            public SituacaoEntrega? SituacaoEntrega { get; set; }
        }

        public record Output
        {
            public List<OutputItem> NotasFiscais { get; set; } = default!;
        }

        public record OutputItem
        {
            public int NumeroOrdem { get; set; } 
            public string NumeroNotaFiscal { get; set; } = default!;
            public string SerieNotaFiscal { get; set; } = default!;
            public int? NumeroPedido { get; set; }
            public string NomeCliente { get; set; } = default!;
            /// <summary>
            /// Derived from the highest history code among the invoice's rows when the result is
            /// projected.
            /// </summary>
            public SituacaoEntrega SituacaoEntrega { get; set; }
        }

        /// <summary>
        /// Flags, so Todas (value 3) answers true to HasFlag for both Entregue and NaoEntregue.
        /// Validation accepts only 1, 2 or 3, so 0 or 4 are rejected.
        /// </summary>
        [Flags]
        public enum SituacaoEntrega
        {
            Entregue = 1,
            NaoEntregue = 2,
            Todas = Entregue | NaoEntregue
        }

        /// <summary>
        /// Never throws to the caller. Validation errors come back as E000A, and database or other
        /// exceptions are mapped by ObterResultadoOperacaoParaExcecao.
        /// </summary>
        public ResultadoOperacao<Output> Executar (Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                if (!_ExecutarValidacoes (input, out var erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha (erroSistema!);
                }

                return ResultadoOperacao<Output>.Sucesso (_ContinuarAposValidacoes (input, dbContext));
            }
            catch (Exception excecao)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter (excecao);
            }
        }


        private static bool _ExecutarValidacoes (Input input, out ErroSistema? erroSistema)
        {
            // Rules are added with the null check first, so later rules can read p's properties.
            // ClienteOid must be positive and different from 7. Enum.IsDefined accepts the three
            // named values, so the combination 1|2 passes as Todas.
            var resultadoValidacao = new PipelineValidacoes<Input> (input)
                .Adicionar (p => p != null, "Dados de entrada inválidos.")
                .Adicionar (p => !string.IsNullOrWhiteSpace (p.CodigoFilial), p => "Campo \"CodigoFilial\" é obrigatório.")
                .Adicionar (p => p.NumeroPedido == null || p.NumeroPedido > 0, p => "Campo \"NumeroPedido\" com valor inválido.")
                .Adicionar (p => p.ClienteOid == null || (p.ClienteOid > 0 && p.ClienteOid != 7), p => "Campo \"ClienteOid\" com valor inválido.")
                .Adicionar (p => p.SituacaoEntrega == null || Enum.IsDefined (p.SituacaoEntrega.Value), p => "Campo \"SituacaoEntrega\" com valor inválido.")
                .Executar ();

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline's message is inserted into the E000A text through the %mensagem
                // placeholder.
                erroSistema = new ErroSistema { CodigoErro = "E000A", Mensagem = new ObterMensagemErro ().Executar ("E000A", new Dictionary<string, string> { ["%mensagem"] = resultadoValidacao.Mensagem! }) };
                return false;
            }

            erroSistema = null;
            return true;
        }

        private static Output _ContinuarAposValidacoes (Input input, EnterpriseDBContext dbContext)
        {
            // With null mapped to Todas, situacaoEntrega is always 1, 2 or 3, so one of the status
            // branches below always applies.
            var situacaoEntrega = input.SituacaoEntrega ?? SituacaoEntrega.Todas;

            // Both Join calls are inner joins, so an item without a matching standard text or
            // billing complement drops out. The newest history is taken (by DataHistorico, then
            // TipoHistorico, descending) only when delivered invoices are requested; otherwise it
            // is null. The dispatch GroupJoin puts Incluir in both keys: when pending invoices are
            // not requested, the left key holds false and never matches the right's true, so
            // Expedicao stays null. Dispatches and orders are left joins, so an item repeats once
            // per matching dispatch.
            var notasFiscais = dbContext.ItensNotasFiscaisSaidas
                    .Join (dbContext.TextosPadrao, a => a.Produto.TextoPadrao, b => b.CodigoProduto, (a, b) => new { NotaFiscalSaida = a.Nota, ItemNotaFiscalSaida = a, Produto = a.Produto, TextoPadrao = b })
                    .Join (dbContext.ComplementoNotaFiscalFaturamento, a => a.NotaFiscalSaida.NumeroOrdem, b => b.NumeroDeOrdem, (a, b) => new { a.NotaFiscalSaida, a.Produto, a.TextoPadrao, ComplementoNotaFiscalFaturamento = b })
                    .SelectMany (p => dbContext.HistoricosAtendimentosExpedicao.Where (q => q.NumeroOrdem == p.NotaFiscalSaida.NumeroOrdem).Where (q => situacaoEntrega == SituacaoEntrega.Todas || situacaoEntrega.HasFlag (SituacaoEntrega.Entregue)).OrderByDescending (q => q.DataHistorico).ThenByDescending (q => q.TipoHistorico).Take (1).DefaultIfEmpty (), (a, b) => new { a.NotaFiscalSaida, a.Produto, a.TextoPadrao, a.ComplementoNotaFiscalFaturamento, HistoricosAtendimentosExpedicao = b })
                    .GroupJoin (dbContext.Expedicoes, a => new { NumeroOrdem = a.NotaFiscalSaida.NumeroOrdem, Incluir = situacaoEntrega == SituacaoEntrega.Todas || situacaoEntrega.HasFlag (SituacaoEntrega.NaoEntregue) }, b => new { NumeroOrdem = b.NumeroOrdemNota, Incluir = true }, (a, b) => new { a.NotaFiscalSaida, a.Produto, a.TextoPadrao, a.ComplementoNotaFiscalFaturamento, a.HistoricosAtendimentosExpedicao, Expedicao = b })
                    .SelectMany (p => p.Expedicao.DefaultIfEmpty (), (a, b) => new { a.NotaFiscalSaida, a.Produto, a.TextoPadrao, a.ComplementoNotaFiscalFaturamento, a.HistoricosAtendimentosExpedicao, Expedicao = b })
                    .GroupJoin (dbContext.Pedidos, a => a.NotaFiscalSaida.NumeroPedido, b => b.NumeroPedido, (a, b) => new { a.NotaFiscalSaida, a.Produto, a.TextoPadrao, a.ComplementoNotaFiscalFaturamento, a.HistoricosAtendimentosExpedicao, a.Expedicao, Pedido = b })
                    .SelectMany (p => p.Pedido.DefaultIfEmpty (), (a, b) => new { a.NotaFiscalSaida, a.Produto, a.TextoPadrao, a.ComplementoNotaFiscalFaturamento, a.HistoricosAtendimentosExpedicao, a.Expedicao, Pedido = b })
                    .Where (p => p.NotaFiscalSaida.CodigoFilial == input.CodigoFilial && p.Produto.OrdemServico == 1);

            // Each optional filter extends the query before it runs, so nothing reaches the
            // database until ToList.
            if (input.NumeroPedido != null)
            {
                notasFiscais = notasFiscais
                    .Where (p => p.NotaFiscalSaida.NumeroPedido == input.NumeroPedido!.Value);
            }

            if (!string.IsNullOrWhiteSpace(input.CodigoServico))
            {
                notasFiscais = notasFiscais
                    .Where (p => p.TextoPadrao.CodigoProduto == input.CodigoServico);

            }

            if (input.ClienteOid != null)
            {
                notasFiscais = notasFiscais
                    .Where (p => p.NotaFiscalSaida.CodigoCliente == input.ClienteOid);
            }

            if (input.DataPrevisaoEntrega != null)
            {
                // Matches the whole calendar day of the given date. A value at 15:30 is cut to
                // midnight, and rows from that midnight up to the next one pass. Pedido comes from
                // a left join, so rows without an order fail this test.
                notasFiscais = notasFiscais
                    .Where (p => p.Pedido.DataPrevisaoEntrega >= input.DataPrevisaoEntrega.Value.Date && p.Pedido.DataPrevisaoEntrega < input.DataPrevisaoEntrega.Value.Date.AddDays (1));
            }

            if (!string.IsNullOrWhiteSpace (input.NumeroNotaFiscal))
            {
                notasFiscais = notasFiscais
                    .Where (p => p.NotaFiscalSaida.NumeroNota == input.NumeroNotaFiscal);
            }

            if (!string.IsNullOrWhiteSpace (input.SerieNotaFiscal))
            {
                notasFiscais = notasFiscais
                    .Where (p => p.NotaFiscalSaida.Serie == input.SerieNotaFiscal);
            }

            // A newest history of code 4 marks delivery, and a dispatch code of 1 to 3 marks it
            // pending. Todas is tested first because it also has both single flags set.
            if (situacaoEntrega == SituacaoEntrega.Todas)
            {
                notasFiscais = notasFiscais
                    .Where (p => p.HistoricosAtendimentosExpedicao!.TipoHistorico == "4" || _ObterTipoHistoricoNaoEntregue().Contains (p.Expedicao.TipoHistorico));
            }
            else if (situacaoEntrega.HasFlag (SituacaoEntrega.Entregue))
            {
                notasFiscais = notasFiscais
                    .Where (p => p.HistoricosAtendimentosExpedicao!.TipoHistorico == "4");
            }
            else if (situacaoEntrega.HasFlag (SituacaoEntrega.NaoEntregue))
            {
                notasFiscais = notasFiscais
                    .Where (p => _ObterTipoHistoricoNaoEntregue().Contains (p.Expedicao.TipoHistorico));
            }

            // Grouping by invoice fields and customer name collapses item and dispatch repeats
            // into one entry per invoice, sorted by number then series, with trailing spaces
            // trimmed. Each row gives its history code, or its dispatch code when there is no
            // history. The highest code as a string decides the status: {"2","4"} gives "4" and
            // Entregue, while {"1","3"} gives "3" and NaoEntregue.
            var result = new Output ()
            {
                NotasFiscais = notasFiscais
                    .GroupBy (p => new
                    {
                        p.NotaFiscalSaida.NumeroOrdem,
                        p.NotaFiscalSaida.NumeroNota,
                        p.NotaFiscalSaida.Serie,
                        p.NotaFiscalSaida.NumeroPedido,
                        p.ComplementoNotaFiscalFaturamento.RazaoSocial
                    })
                    .OrderBy (p => p.Key.NumeroNota)
                    .ThenBy (p => p.Key.Serie)
                    .Select (p => new OutputItem ()
                    {
                        NumeroOrdem = p.Key.NumeroOrdem,
                        NumeroNotaFiscal = p.Key.NumeroNota.TrimEnd (),
                        SerieNotaFiscal = p.Key.Serie.TrimEnd (),
                        NumeroPedido = p.Key.NumeroPedido,
                        NomeCliente = p.Key.RazaoSocial.TrimEnd (),
                        SituacaoEntrega = p.Max (q => q.HistoricosAtendimentosExpedicao!.TipoHistorico ?? q.Expedicao.TipoHistorico) == "4" ? SituacaoEntrega.Entregue : SituacaoEntrega.NaoEntregue
                    })
                    .ToList ()
            };

            return result;
        }

        /// <summary>
        /// Dispatch codes that count as not delivered. Contains is applied to this array inside the
        /// query expressions.
        /// </summary>
        private static string[] _ObterTipoHistoricoNaoEntregue ()
        {
            return new string[] { "1", "2", "3" };
        }
    }
}
