/*
 * Lists the outgoing invoices of one branch that are linked to expeditions, as a single EF Core
 * query built and then run in memory. Executar validates the input, then builds the query and runs
 * it. Validation failures and exceptions come back as failure results rather than being thrown.
 * The query starts from expeditions joined to invoices. It drops invoices whose billed items
 * already have a routing value and keeps those whose latest attendance history flag equals
 * Estorno. It then applies the optional filters and projects each row into OutputNotaFiscal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.Expedicao
{
    public class ListarNotasRotaEntrega : IListarNotasRotaEntrega
    {
        /// <summary>
        /// Returns Falha with the validation error or Sucesso with the list. Any exception raised
        /// while validating or querying, including database errors, is turned into a result by
        /// ObterResultadoOperacaoParaExcecao.
        /// </summary>
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }

                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            // Only CodigoFilial is required; every other filter is optional and is skipped when
            // blank or zero.
            ResultadoValidacao<Input> resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => !string.IsNullOrWhiteSpace(p.CodigoFilial), "O código da filial não foi informado.")
                .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline's message is substituted for the %mensagem placeholder of error
                // E000A.
                erroSistema = new()
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new()
                    {
                        {"%mensagem", resultadoValidacao.Mensagem}
                    }),
                };

                return false;
            }

            // The out parameter must be assigned on this path too; null means no error.
            erroSistema = null;

            return true;
        }
        
        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // TipoHistorico is compared as text. EF Core translates Contains on this local array
            // into an SQL IN list.
            string[] tiposHistoricoExpedicao = {"1", "2", "3"};
            // Read-only queries, so the context does not track the loaded entities.
            var expedicoes = dbContext.Expedicoes.AsNoTracking();
            var notasFiscaisSaidas = dbContext.NotasFiscaisSaidas.AsNoTracking();
            // An invoice matching several expeditions yields one row per expedition, which the
            // later Distinct collapses. The second Where drops an invoice if any of its items has
            // a billed-item row for the same order with a nonzero Roteirizador or
            // CargaRoteirizador. A null CargaRoteirizador counts as zero.
            var notasSaida = expedicoes.Join(notasFiscaisSaidas, a => a.NumeroOrdemNota, b => b.NumeroOrdem,
                (a, b) => new
                {
                    Expedicao = a,
                    NotaFiscalSaida = b
                }).Where(p => p.NotaFiscalSaida.Atualizado == true && p.NotaFiscalSaida.DataCancelamento == null 
                                                                   && p.NotaFiscalSaida.EspecieDocumento == "NF" 
                                                                   && p.NotaFiscalSaida.NumeroPedido > 0
                                                                   && p.NotaFiscalSaida.CodigoFilial == input.CodigoFilial 
                                                                   && p.Expedicao.TipoEntrega == "F"
                                                                   && tiposHistoricoExpedicao.Contains(p.Expedicao.TipoHistorico))
                                                                   .Where(p =>
                                                                       !dbContext.ItensNotasFiscaisSaidas
                                                                           .Where(itf => itf.NumeroOrdem == p.NotaFiscalSaida.NumeroOrdem)
                                                                           .Any(itf => dbContext.ItensFaturados
                                                                               .Where(ifa => ifa.Item == itf.ItemPedido)
                                                                               .Where(ifa => ifa.NumeroPedido == p.NotaFiscalSaida.NumeroPedido)
                                                                               .Any(ifa => ifa.Roteirizador != 0 ||
                                                                                           (ifa.CargaRoteirizador ?? 0) !=
                                                                                           0)));

            // Takes the newest history row by DataHistorico, with Id breaking ties, and compares
            // its SaiuParaEntrega with Estorno. With no history row, or a null flag, the value is
            // false, so such invoices appear only when Estorno is false. For example, if the
            // newest row has the flag true, the invoice is listed only when Estorno is true.
            notasSaida = notasSaida.Where(p =>
                dbContext.HistoricosAtendimentosExpedicao
                    .Where(h => h.NumeroOrdem == p.NotaFiscalSaida.NumeroOrdem)
                    .OrderByDescending(h => h.DataHistorico)
                    .ThenByDescending(h => h.Id)
                    .Select(h => h.SaiuParaEntrega == true)
                    .FirstOrDefault() == input.Estorno);

            // Text filters use exact equality and apply only when the value is not blank.
            if (!string.IsNullOrWhiteSpace(input.NumeroNota))
            {
                notasSaida = notasSaida.Where(p => p.NotaFiscalSaida.NumeroNota == input.NumeroNota);
            }

            if (!string.IsNullOrWhiteSpace(input.Serie))
            {
                notasSaida = notasSaida.Where(p => p.NotaFiscalSaida.Serie == input.Serie);
            }

            if (!string.IsNullOrWhiteSpace(input.ChaveAcesso))
            {
                // When this filter is given, an invoice without a complement row cannot match.
                notasSaida = notasSaida.Where(p =>
                    p.NotaFiscalSaida.ComplementoNotaFiscalSaida.ChaveDeAcessoNFe == input.ChaveAcesso);
            }

            // Zero or negative means no load filter. Otherwise an invoice matches if any billed
            // item of its order is in that load.
            if (input.NumeroCarga > 0)
            {
                notasSaida = notasSaida.Where(p => dbContext.ItensFaturados.Any(ifa =>
                    ifa.NumeroPedido == p.NotaFiscalSaida.NumeroPedido && ifa.NumeroCarga == input.NumeroCarga));
            }

            if (input.DataEmissao.HasValue)
            {
                // The time part is ignored: any moment of a day gives midnight of that day up to
                // midnight of the next, with the end bound excluded.
                DateTime dataEmissaoInicial = input.DataEmissao.Value.Date;
                DateTime dataEmissaoFinal = dataEmissaoInicial.AddDays(1);
                notasSaida = notasSaida.Where(p =>
                    p.NotaFiscalSaida.DataEmissao >= dataEmissaoInicial && p.NotaFiscalSaida.DataEmissao < dataEmissaoFinal);
            }

            // NomeCliente is null when no person has that Oid. NumeroCarga is the highest load
            // number among the order's billed items; the cast to int? makes Max return null on no
            // rows, which becomes 0. Distinct removes duplicate rows, and ToList runs the query.
            var notas = notasSaida.Select(p => new OutputNotaFiscal()
            {
                NumeroOrdem = p.NotaFiscalSaida.NumeroOrdem,
                NumeroNota = p.NotaFiscalSaida.NumeroNota,
                Serie = p.NotaFiscalSaida.Serie,
                NumeroPedido = p.NotaFiscalSaida.NumeroPedido,
                NumeroOrdemVenda = p.NotaFiscalSaida.NumeroOrdemVenda,
                CodigoFilial = p.NotaFiscalSaida.CodigoFilial,
                DataEmissao = p.NotaFiscalSaida.DataEmissao,
                ValorNotaFiscal = p.NotaFiscalSaida.ValorContabil,
                ClienteOid = p.NotaFiscalSaida.CodigoCliente,
                NomeCliente = dbContext.Pessoas.Where(pe => pe.Oid == p.NotaFiscalSaida.CodigoCliente).Select(pe => pe.Nome).FirstOrDefault(),
                NumeroCarga = dbContext.ItensFaturados.Where(ifa => ifa.NumeroPedido == p.NotaFiscalSaida.NumeroPedido)
                    .Max(ifa => (int?)ifa.NumeroCarga) ?? 0
            }).Distinct().OrderBy(p => p.NumeroOrdem).ToList();
            
            Output output = new ()
            {
                NotasFiscais = notas
            };
            
            return output;
        }

        public record Input
        {
            public string CodigoFilial { get; set; }
            /// <summary>
            /// Chooses which value of the latest history flag is listed: false lists invoices
            /// without it, true lists those with it.
            /// </summary>
            public bool Estorno { get; set; }
            public string NumeroNota { get; set; }
            public string Serie { get; set; }
            public string ChaveAcesso { get; set; }
            /// <summary>
            /// Zero disables the load filter.
            /// </summary>
            public int NumeroCarga { get; set; }
            public DateTime? DataEmissao { get; set; }
        } 
        
        public record Output
        {
            public List<OutputNotaFiscal> NotasFiscais { get; set; }
        }

        public record OutputNotaFiscal
        {
            public int NumeroOrdem { get; set; }
            public string NumeroNota { get; set; }
            public string Serie { get; set; }
            public int NumeroPedido { get; set; }
            public int NumeroOrdemVenda { get; set; }
            public string CodigoFilial { get; set; }
            public DateTime DataEmissao { get; set; }
            public decimal ValorNotaFiscal { get; set; }
            public int ClienteOid { get; set; }
            public string NomeCliente { get; set; }
            /// <summary>
            /// Highest load among the order's billed items, or 0 when it has none.
            /// </summary>
            public int NumeroCarga { get; set; } 
        }
    }
}
