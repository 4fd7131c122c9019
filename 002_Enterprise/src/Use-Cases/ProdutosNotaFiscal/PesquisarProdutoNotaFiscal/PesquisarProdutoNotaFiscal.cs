/*
 * Searches entry or exit invoices for a given product code and returns one row per invoice and
 * product. Executar first runs _ExecutarValidacoes; only if that passes does
 * _ContinuarAposValidacoes query the database. The query builds a left join from invoices to their
 * items, filters by the optional invoice number, series and access key, then groups the rows in
 * memory. Validation failures and any thrown exception are both returned as a failed
 * ResultadoOperacao rather than propagated to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.EventoNFe
{
    public class PesquisarProdutoNotaFiscal : IPesquisarProdutoNotaFiscal
    {
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                // Validation runs before any database access, so bad input returns a failure
                // without touching dbContext.
                if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))                
                    return ResultadoOperacao<Output>.Falha(erroSistema);

                var output = _ContinuarAposValidacoes(input, dbContext);

                return ResultadoOperacao<Output>.Sucesso(output);
            }
            catch (Exception ex)
            {
                // Any exception from validation, the query or materialisation ends here and is
                // turned into a failure result, so Executar does not throw to its caller.
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            // Input must be non-null, TipoNotaFiscal must be a defined TipoNota value and
            // CodigoProduto must be non-blank. At least one of NumeroNotaFiscal or ChaveAcesso
            // must be given, while Serie stays optional.
            var validacoes =
                new PipelineValidacoes<Input>(input)
                    .Adicionar(p => p != null, "Dados de entrada inválidos.")
                    .Adicionar(p => Enum.IsDefined(typeof(TipoNota), p.TipoNotaFiscal),
                               p => "Campo \"TipoNotaFiscal\" com valor inválido.")
                    .Adicionar(p => !string.IsNullOrWhiteSpace(p.CodigoProduto),
                               p => "Campo \"CodigoProduto\" é obrigatório.")
                    .Adicionar(p => !string.IsNullOrWhiteSpace(p.NumeroNotaFiscal) || !string.IsNullOrWhiteSpace(p.ChaveAcesso),
                               p => "\"Número da Nota Fiscal\" ou \"Chave de Acesso\" deve ser informado.")
                    .Executar();

            if (!validacoes.DadosValidos)
            {
                // Every validation failure uses code E000A, and the pipeline's message fills the
                // %mensagem placeholder in that code's message text.
                erroSistema =
                    new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem =
                            new ObterMensagemErro()
                                .Executar("E000A",
                                          new Dictionary<string, string>
                                          {
                                              { "%mensagem", validacoes.Mensagem }
                                          })
                    };

                return false;
            }
            else
            {
                // The out parameter must be assigned on every path, so the success path sets it to
                // null.
                erroSistema = null;
                return true;
            }
        }

        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            IQueryable<OutputItem> raw = null;

            // The join key pairs the invoice's NumeroOrdem with the requested product code, so
            // only items of that invoice with that product match. GroupJoin followed by SelectMany
            // over DefaultIfEmpty makes this a left outer join, so an invoice with no matching
            // item is still kept in the query.
            if (input.TipoNotaFiscal == TipoNota.ENTRADA)
                raw =
                    dbContext.NotasFiscaisEntradas
                        .GroupJoin(dbContext.ItensNotasFiscaisEntradas,
                                   p => new
                                   {
                                       p.NumeroOrdem,
                                       CodigoProduto = input.CodigoProduto
                                   },
                                   p => new
                                   {
                                       p.NumeroOrdem,
                                       p.CodigoProduto
                                   },
                                   (a, b) => new
                                   {
                                       NotaFiscalEntrada = a,
                                       ItemNotaFiscalEntrada = b,
                                   })
                        .SelectMany(p => p.ItemNotaFiscalEntrada.DefaultIfEmpty(),
                                    (a, b) => new
                                    {
                                        NotaFiscalEntrada = a.NotaFiscalEntrada,
                                        ItemNotaFiscalEntrada = b
                                    })
                        .Select(p => new OutputItem
                        {
                            NumeroOrdem = p.NotaFiscalEntrada.NumeroOrdem,
                            NumeroNotaFiscal = p.NotaFiscalEntrada.NumeroNota.TrimEnd(),
                            Serie = p.NotaFiscalEntrada.Serie.TrimEnd(),
                            Data = p.NotaFiscalEntrada.DataChegada,
                            ChaveAcesso = p.NotaFiscalEntrada.ComplementoNotaFiscalEntrada.ChaveDeAcessoNFe,
                            CodigoFilial = p.NotaFiscalEntrada.CodigoFilial,
                            CodigoProduto = p.ItemNotaFiscalEntrada.CodigoProduto,
                            Item = p.ItemNotaFiscalEntrada.Item
                        });
            // Exit invoices use the same join shape as entry invoices, but Data comes from
            // DataEmissao instead of DataChegada.
            if (input.TipoNotaFiscal == TipoNota.SAIDA)
                raw =
                    dbContext.NotasFiscaisSaidas
                        .GroupJoin(dbContext.ItensNotasFiscaisSaidas,
                                   p => new
                                   {
                                       p.NumeroOrdem,
                                       CodigoProduto = input.CodigoProduto
                                   },
                                   p => new
                                   {
                                       p.NumeroOrdem,
                                       p.CodigoProduto
                                   },
                                   (a, b) => new
                                   {
                                       NotaFiscalSaida = a,
                                       ItemNotaFiscalSaida = b,
                                   })
                        .SelectMany(p => p.ItemNotaFiscalSaida.DefaultIfEmpty(),
                                    (a, b) => new
                                    {
                                        NotaFiscalSaida = a.NotaFiscalSaida,
                                        ItemNotaFiscalSaida = b
                                    })
                        .Select(p => new OutputItem
                        {
                            NumeroOrdem = p.NotaFiscalSaida.NumeroOrdem,
                            NumeroNotaFiscal = p.NotaFiscalSaida.NumeroNota.TrimEnd(),
                            Serie = p.NotaFiscalSaida.Serie.TrimEnd(),
                            Data = p.NotaFiscalSaida.DataEmissao,
                            ChaveAcesso = p.NotaFiscalSaida.ComplementoNotaFiscalSaida.ChaveDeAcessoNFe,
                            CodigoFilial = p.NotaFiscalSaida.CodigoFilial,
                            CodigoProduto = p.ItemNotaFiscalSaida.CodigoProduto,
                            Item = p.ItemNotaFiscalSaida.Item
                        });

            // These filters are added to the query before ToList, so they become part of the
            // database query. They compare against the projected values, where NumeroNotaFiscal
            // and Serie were already right-trimmed. For example, a stored number "123   " matches
            // an input of "123", but an input with trailing spaces does not match because the
            // input itself is not trimmed.
            if (!string.IsNullOrWhiteSpace(input.NumeroNotaFiscal)) raw = raw.Where(p => p.NumeroNotaFiscal == input.NumeroNotaFiscal);
            if (!string.IsNullOrWhiteSpace(input.Serie)) raw = raw.Where(p => p.Serie == input.Serie);
            if (!string.IsNullOrWhiteSpace(input.ChaveAcesso)) raw = raw.Where(p => p.ChaveAcesso == input.ChaveAcesso);

            // ToList runs the query, and grouping then happens in memory on (NumeroOrdem,
            // CodigoProduto). If the product appears on several items of one invoice, for example
            // items "01" and "02", only one OutputItem is produced, and its Item and other fields
            // come from the first row in the group.
            var List =
                raw.ToList()
                    .GroupBy(p => new
                    {
                        p.NumeroOrdem,
                        p.CodigoProduto
                    })
                    .Select(p => new OutputItem
                    {
                        NumeroOrdem = p.Key.NumeroOrdem,
                        NumeroNotaFiscal = p.First().NumeroNotaFiscal,
                        Serie = p.First().Serie,
                        Data = p.First().Data,
                        ChaveAcesso = p.First().ChaveAcesso,
                        CodigoFilial = p.First().CodigoFilial,
                        CodigoProduto = p.Key.CodigoProduto,
                        Item = p.First().Item
                    })
                    .ToList();

            return new Output
            {
                NotasFiscais = List
            };
        }

        /// <summary>
        /// Fields are not trimmed here, and NumeroNotaFiscal, Serie and ChaveAcesso are applied as
        /// filters only when they are not blank.
        /// </summary>
        public record Input
        {
            public string CodigoProduto { get; set; }
            public TipoNota TipoNotaFiscal { get; set; }
            public string NumeroNotaFiscal { get; set; }
            public string Serie { get; set; }
            public string ChaveAcesso { get; set; }
        }

        public record Output
        {
            /// <summary>
            /// Holds one entry per (NumeroOrdem, CodigoProduto) pair that was found. The list is
            /// empty rather than null when nothing matches.
            /// </summary>
            public List<OutputItem> NotasFiscais { get; set; }
        }

        /// <summary>
        /// Data is nullable. CodigoProduto and Item come from the item side of the left join.
        /// </summary>
        public record OutputItem
        {
            public int NumeroOrdem { get; set; }
            public string NumeroNotaFiscal { get; set; }
            public string Serie { get; set; }
            public DateTime? Data { get; set; }
            public string ChaveAcesso { get; set; }
            public string CodigoFilial { get; set; }
            public string CodigoProduto { get; set; }
            public string Item { get; set; }
        }
    }
}
