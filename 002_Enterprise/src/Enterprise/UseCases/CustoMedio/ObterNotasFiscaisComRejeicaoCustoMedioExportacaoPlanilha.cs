/*
 * Builds the rows for a spreadsheet export of average-cost rejections, drawing on both incoming
 * and outgoing invoice items. Executar validates the filters in Input, and only then builds two
 * database queries: one for rejections of type "E" joined with incoming invoice items, one for
 * type "S" joined with outgoing invoice items. Both queries apply the same optional date,
 * situation and reason filters and project into the same OutputItem shape. That lets them be
 * concatenated, sorted and read into a single list. A validation error or any thrown exception
 * comes back as a failed ResultadoOperacao instead of propagating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.CustoMedio
{
    /// <summary>
    /// Holds no state, so the same instance can serve any number of calls; each call works only on
    /// the Input and database context it is given.
    /// </summary>
    public class ObterNotasFiscaisComRejeicaoCustoMedioExportacaoPlanilha : IObterNotasFiscaisComRejeicaoCustoMedioExportacaoPlanilha
    {
        /// <summary>
        /// Validation runs before any query is built, so invalid input never reaches the database.
        /// </summary>
        public ResultadoOperacao<Output> Executar(Input input, DB.EnterpriseDBContext dbContext)
        {
            try
            {
                var dadosValidos = _ExecutarValidacoes(input, out ErroSistema? erroSistema);

                if (!dadosValidos)
                {
                    // The null-forgiving operator relies on _ExecutarValidacoes always setting
                    // erroSistema whenever it returns false.
                    return ResultadoOperacao<Output>.Falha(erroSistema!);
                }

                var output = _ContinuarAposValidacoes(input, dbContext);

                return ResultadoOperacao<Output>.Sucesso(output);
            }
            catch (Exception ex)
            {
                // Every exception, including one raised while the database is being read in
                // _ContinuarAposValidacoes, is turned into a failure result by
                // ObterResultadoOperacaoParaExcecao.
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }

        /// <summary>
        /// Returns true with erroSistema set to null when every rule passes; otherwise returns
        /// false with an E000A error whose text comes from the pipeline message.
        /// </summary>
        private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
        {
            var resultadoValidacao = new PipelineValidacoes<Input>(input)
                .Adicionar(p => p != null, "Dados de entrada inválidos.")
                .Adicionar(p => p.DataInicial.HasValue && p.DataFinal.HasValue ? p.DataInicial <= p.DataFinal : true, "Data inicial deve ser menor ou igual a data final.")
                .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // The pipeline message replaces the %mensagem placeholder in the E000A template,
                // so the caller sees which rule failed.
                erroSistema = new ErroSistema
                {
                    CodigoErro = "E000A",
                    Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                    {
                        ["%mensagem"] = resultadoValidacao.Mensagem,
                    })
                };

                return false;
            }

            erroSistema = null;
            return true;
        }

        /// <summary>
        /// Nothing is read from the database until ToList runs, so the two deferred queries below
        /// are executed only here.
        /// </summary>
        private static Output _ContinuarAposValidacoes(Input input, DB.EnterpriseDBContext dbContext)
        {
            var queryNotasEntrada = _ObterNotasEntrada(input, dbContext);
            var queryNotasSaida = _ObterNotasSaida(input, dbContext);

            // Rows are sorted by invoice number, then series, then item, then rejection time, so
            // all rejections of one invoice item sit together in time order. NumeroNota and Serie
            // are strings, so the order they produce is text order, not numeric order.
            var itens = queryNotasEntrada.Concat(queryNotasSaida)
                .OrderBy(p => p.NumeroNota)
                .ThenBy(p => p.Serie)
                .ThenBy(p => p.Item)
                .ThenBy(p => p.DataHoraRejeicao)
                .ToList();

            var output = new Output
            {
                Itens = itens,
            };

            return output;
        }

        /// <summary>
        /// Builds the deferred query for rejections on incoming invoice items. It runs only when
        /// the caller enumerates it.
        /// </summary>
        private static IQueryable<OutputItem> _ObterNotasEntrada(Input input, DB.EnterpriseDBContext dbContext)
        {
            // Type "E" restricts this query to rejections tied to incoming invoices;
            // _ObterNotasSaida uses "S" for the outgoing side.
            var queryItens = dbContext.RejeicoesCustoOnline
                .Where(p => p.Tipo == "E");

            if (input.DataInicial.HasValue)
            {
                // Taking .Date drops the time of day, so the lower bound is midnight at the start
                // of the chosen day.
                queryItens = queryItens.Where(p => p.Data >= input.DataInicial.Value.Date);
            }

            if (input.DataFinal.HasValue)
            {
                // The upper bound is exclusive and falls on the next midnight. A DataFinal on day
                // D at 15:30 becomes "before 00:00 of D+1", which keeps every rejection made
                // during day D.
                queryItens = queryItens.Where(p => p.Data < input.DataFinal.Value.Date.AddDays(1));
            }

            if (input.Situacao.HasValue)
            {
                queryItens = queryItens.Where(p => p.Situacao == input.Situacao.Value);
            }

            if (input.CodigoMotivo.HasValue)
            {
                // The enum is cast to int because the stored reason code is compared as an
                // integer.
                queryItens = queryItens.Where(p => p.CodigoMotivo == (int)input.CodigoMotivo.Value);
            }

            // Matches a rejection to its invoice item on both order number and item. These are
            // inner joins, so a rejection with no matching item, supplier or TPO is left out of
            // the export.
            var queryItensDetalhados = queryItens.Join(dbContext.ItensNotasFiscaisEntradas,
                    a => new { NumeroOrdem = a.NumeroOrdem!.Value, a.Item },
                    b => new { b.NumeroOrdem, b.Item },
                    (a, b) => new
                    {
                        RejeicaoCustoOnline = a,
                        ItemNotaFiscalEntrada = b,
                    })
                .Join(dbContext.Pessoas,
                    a => a.ItemNotaFiscalEntrada.Nota.OidFornecedor,
                    b => b.Oid,
                    (a, b) => new
                    {
                        a.RejeicaoCustoOnline,
                        a.ItemNotaFiscalEntrada,
                        Fornecedor = b,
                    })
                .Join(dbContext.TPOs,
                    a => a.ItemNotaFiscalEntrada.Nota.TPO,
                    b => b.HierarquiaNumero,
                    (a, b) => new
                    {
                        a.RejeicaoCustoOnline,
                        a.ItemNotaFiscalEntrada,
                        a.Fornecedor,
                        TPO = b,
                    });

            // NotaFiscal is built as trimmed number + "/" + series, so " 123" with series "1"
            // becomes "123/1". SituacaoDescricao maps EnviadoParaReprocessamento and
            // DispensadoRecalculo to their labels and gives "Aguardando análise" for every other
            // value, including null. The cost values come from the item's Complemento.
            var query = queryItensDetalhados.Select(p => new OutputItem
            {
                CodigoFilial = p.ItemNotaFiscalEntrada.Nota.CodigoFilial!,
                DataHoraRejeicao = p.RejeicaoCustoOnline.Data,
                NumeroOrdem = p.ItemNotaFiscalEntrada.Nota.NumeroOrdem,
                NumeroNota = p.ItemNotaFiscalEntrada.Nota.NumeroNota!,
                Serie = p.ItemNotaFiscalEntrada.Nota.Serie!,
                NotaFiscal = p.ItemNotaFiscalEntrada.Nota.NumeroNota!.Trim() + "/" + p.ItemNotaFiscalEntrada.Nota.Serie!,
                Tipo = p.RejeicaoCustoOnline.Tipo!,
                DataNotaFiscal = p.ItemNotaFiscalEntrada.Nota.DataChegada,
                Tpo = p.ItemNotaFiscalEntrada.Nota.TPO!,
                CodigoNomeTpo = p.TPO.Codigo!.Trim() + "-" + p.TPO.Nome!,
                Fornecedor = p.Fornecedor.Nome!,
                ValorContabil = p.ItemNotaFiscalEntrada.Nota.ValorContabil,
                CodigoMotivo = (CodigoMotivoRejeicaoCustoMedio?)p.RejeicaoCustoOnline.CodigoMotivo,
                Motivo = p.RejeicaoCustoOnline.MotivoRejeicaoCustoMedio.Motivo!,
                Situacao = p.RejeicaoCustoOnline.Situacao,
                SituacaoDescricao = p.RejeicaoCustoOnline.Situacao == SituacaoRejeicaoCustoOnline.EnviadoParaReprocessamento
                    ? "Enviado para reprocessamento"
                    : (p.RejeicaoCustoOnline.Situacao == SituacaoRejeicaoCustoOnline.DispensadoRecalculo ? "Dispensado recálculo" : "Aguardando análise"),
                Item = p.ItemNotaFiscalEntrada.Item!,
                CodigoProduto = p.ItemNotaFiscalEntrada.CodigoProduto!,
                Descricao = p.ItemNotaFiscalEntrada.Produto.Complemento!.DescricaoLonga!,
                Quantidade = p.ItemNotaFiscalEntrada.Quantidade,
                Unidade = p.ItemNotaFiscalEntrada.Unidade!,
                Preco = p.ItemNotaFiscalEntrada.Preco,
                Cst = p.ItemNotaFiscalEntrada.Cst!,
                CustoMedioAtualizado = p.ItemNotaFiscalEntrada.CustoMedioAtualizado ?? false,
                ValorCustoMedioAtualizado = p.ItemNotaFiscalEntrada.Complemento!.ValorCustoMedioAtualizado,
                ValorICMSCustoMedioAtualizado = p.ItemNotaFiscalEntrada.Complemento!.ValorICMSCustoMedioAtualizado,
                Historico = p.RejeicaoCustoOnline.Historico!,
                UsuarioOid = p.RejeicaoCustoOnline.UsuarioOid,
                Usuario = p.RejeicaoCustoOnline.Usuario!.Nome!,
            });

            return query;
        }

        /// <summary>
        /// Mirrors _ObterNotasEntrada for outgoing invoices: type "S", outgoing items, the customer
        /// in place of the supplier, and the emission date in place of the arrival date. Both
        /// projections must fill OutputItem the same way so that Concat can combine them.
        /// </summary>
        private static IQueryable<OutputItem> _ObterNotasSaida(Input input, DB.EnterpriseDBContext dbContext)
        {
            var queryItens = dbContext.RejeicoesCustoOnline
                .Where(p => p.Tipo == "S");

            if (input.DataInicial.HasValue)
            {
                queryItens = queryItens.Where(p => p.Data >= input.DataInicial.Value.Date);
            }

            if (input.DataFinal.HasValue)
            {
                queryItens = queryItens.Where(p => p.Data < input.DataFinal.Value.Date.AddDays(1));
            }

            if (input.Situacao.HasValue)
            {
                queryItens = queryItens.Where(p => p.Situacao == input.Situacao.Value);
            }

            if (input.CodigoMotivo.HasValue)
            {
                queryItens = queryItens.Where(p => p.CodigoMotivo == (int)input.CodigoMotivo.Value);
            }

            var queryItensDetalhados = queryItens.Join(dbContext.ItensNotasFiscaisSaidas,
                    a => new { NumeroOrdem = a.NumeroOrdem!.Value, a.Item },
                    b => new { b.NumeroOrdem, b.Item },
                    (a, b) => new
                    {
                        RejeicaoCustoOnline = a,
                        ItemNotaFiscalSaida = b,
                    })
                .Join(dbContext.Pessoas,
                    a => a.ItemNotaFiscalSaida.Nota.CodigoCliente,
                    b => b.Oid,
                    (a, b) => new
                    {
                        a.RejeicaoCustoOnline,
                        a.ItemNotaFiscalSaida,
                        Destinatario = b,
                    })
                .Join(dbContext.TPOs,
                    a => a.ItemNotaFiscalSaida.Nota.TPO,
                    b => b.HierarquiaNumero,
                    (a, b) => new
                    {
                        a.RejeicaoCustoOnline,
                        a.ItemNotaFiscalSaida,
                        a.Destinatario,
                        TPO = b,
                    });

            // Unlike the incoming side, the average-cost values here are read straight from the
            // item's ValorCustoMedio and ValorICMSCustoMedio, and DataNotaFiscal takes the
            // emission date.
            var query = queryItensDetalhados.Select(p => new OutputItem
            {
                CodigoFilial = p.ItemNotaFiscalSaida.Nota.CodigoFilial!,
                DataHoraRejeicao = p.RejeicaoCustoOnline.Data,
                NumeroOrdem = p.ItemNotaFiscalSaida.Nota.NumeroOrdem,
                NumeroNota = p.ItemNotaFiscalSaida.Nota.NumeroNota!,
                Serie = p.ItemNotaFiscalSaida.Nota.Serie!,
                NotaFiscal = p.ItemNotaFiscalSaida.Nota.NumeroNota!.Trim() + "/" + p.ItemNotaFiscalSaida.Nota.Serie!,
                Tipo = p.RejeicaoCustoOnline.Tipo!,
                DataNotaFiscal = p.ItemNotaFiscalSaida.Nota.DataEmissao,
                Tpo = p.ItemNotaFiscalSaida.Nota.TPO!,
                CodigoNomeTpo = p.TPO.Codigo!.Trim() + "-" + p.TPO.Nome!,
                Fornecedor = p.Destinatario.Nome!,
                ValorContabil = p.ItemNotaFiscalSaida.Nota.ValorContabil,
                CodigoMotivo = (CodigoMotivoRejeicaoCustoMedio?)p.RejeicaoCustoOnline.CodigoMotivo,
                Motivo = p.RejeicaoCustoOnline.MotivoRejeicaoCustoMedio.Motivo!,
                Situacao = p.RejeicaoCustoOnline.Situacao,
                SituacaoDescricao = p.RejeicaoCustoOnline.Situacao == SituacaoRejeicaoCustoOnline.EnviadoParaReprocessamento
                    ? "Enviado para reprocessamento"
                    : (p.RejeicaoCustoOnline.Situacao == SituacaoRejeicaoCustoOnline.DispensadoRecalculo ? "Dispensado recálculo" : "Aguardando análise"),
                Item = p.ItemNotaFiscalSaida.Item!,
                CodigoProduto = p.ItemNotaFiscalSaida.CodigoProduto!,
                Descricao = p.ItemNotaFiscalSaida.Produto.Complemento!.DescricaoLonga!,
                Quantidade = p.ItemNotaFiscalSaida.Quantidade,
                Unidade = p.ItemNotaFiscalSaida.Unidade!,
                Preco = p.ItemNotaFiscalSaida.Preco,
                Cst = p.ItemNotaFiscalSaida.Cst!,
                CustoMedioAtualizado = p.ItemNotaFiscalSaida.CustoMedioAtualizado ?? false,
                ValorCustoMedioAtualizado = p.ItemNotaFiscalSaida.ValorCustoMedio,
                ValorICMSCustoMedioAtualizado = p.ItemNotaFiscalSaida.ValorICMSCustoMedio,
                Historico = p.RejeicaoCustoOnline.Historico!,
                UsuarioOid = p.RejeicaoCustoOnline.UsuarioOid,
                Usuario = p.RejeicaoCustoOnline.Usuario!.Nome!,
            });

            return query;
        }

        /// <summary>
        /// Every filter is optional; a null property adds no Where clause, so an empty Input
        /// returns every rejection of both types.
        /// </summary>
        public record Input
        {
            public DateTime? DataInicial { get; set; }
            public DateTime? DataFinal { get; set; }
            /// <summary>
            /// Compared by equality with the rejection's Situacao.
            /// </summary>
            public SituacaoRejeicaoCustoOnline? Situacao { get; set; }
            public CodigoMotivoRejeicaoCustoMedio? CodigoMotivo { get; set; }
        }

        /// <summary>
        /// Itens is filled on success with the sorted list and is empty, not null, when no
        /// rejection matches.
        /// </summary>
        public record Output
        {
            public List<OutputItem>? Itens { get; set; }
        }

        /// <summary>
        /// One spreadsheet row per rejection. Both the incoming and outgoing queries fill every
        /// property, so rows from either side have the same columns.
        /// </summary>
        public record OutputItem
        {
            public string CodigoFilial { get; set; } = default!;
            public DateTime? DataHoraRejeicao { get; set; }
            public int NumeroOrdem { get; set; }
            public string NumeroNota { get; set; } = default!;
            public string Serie { get; set; } = default!;
            /// <summary>
            /// Number and series joined by "/"; NumeroNota and Serie keep the raw values used for
            /// sorting.
            /// </summary>
            public string NotaFiscal { get; set; } = default!;
            public string Tipo { get; set; } = default!;
            public DateTime? DataNotaFiscal { get; set; }
            public string Tpo { get; set; } = default!;
            public string CodigoNomeTpo { get; set; } = default!;
            /// <summary>
            /// Holds the supplier name for type "E" rows and the customer name for type "S" rows.
            /// </summary>
            public string Fornecedor { get; set; } = default!;
            public decimal ValorContabil { get; set; }
            public CodigoMotivoRejeicaoCustoMedio? CodigoMotivo { get; set; }
            public string Motivo { get; set; } = default!;
            public SituacaoRejeicaoCustoOnline? Situacao { get; set; }
            public string SituacaoDescricao { get; set; } = default!;
            public string Item { get; set; } = default!;
            public string CodigoProduto { get; set; } = default!;
            public string Descricao { get; set; } = default!;
            public decimal Quantidade { get; set; }
            public string Unidade { get; set; } = default!;
            public decimal Preco { get; set; }
            public string Cst { get; set; } = default!;
            /// <summary>
            /// False when the item's own flag is null.
            /// </summary>
            public bool CustoMedioAtualizado { get; set; }
            /// <summary>
            /// Taken from the item's Complemento for incoming rows and from the item itself for
            /// outgoing rows; either may be null.
            /// </summary>
            public decimal? ValorCustoMedioAtualizado { get; set; }
            public decimal? ValorICMSCustoMedioAtualizado { get; set; }
            public string Historico { get; set; } = default!;
            public int? UsuarioOid { get; set; }
            public string Usuario { get; set; } = default!;
        }
    }
}
