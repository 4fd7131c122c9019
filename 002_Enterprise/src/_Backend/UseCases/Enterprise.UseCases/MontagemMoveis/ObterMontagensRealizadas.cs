/*
 * Lists completed furniture assemblies as one row per assembler, date, order, branch, invoice,
 * series and customer, each with a summed service value. Executar first runs _ExecutarValidacoes
 * on the input. If the period is rejected, it returns a failure and never touches the database.
 * Otherwise _ContinuarAposValidacoes builds a single query from the dbContext the caller supplies,
 * adds the optional filters, then groups, orders and projects the rows. It runs that query once,
 * at ToList.
 */
using Enterprise.DB;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.MontagemMoveis
{
    /// <summary>
    /// Usecase - Retorna as montagens realizadas
    /// </summary>
    /// <remarks>Retorna o listao das montagens realizadas no período.</remarks>
    public class ObterMontagensRealizadas : IObterMontagensRealizadas
    {
        /// <summary>
        /// Parametros de entrada
        /// </summary>
        public record Input
        {
            /// <summary>
            /// Filtra por código da filial
            /// </summary>
            /// <example>01.</example>
            public string CodigoFilial { get; set; }

            /// <summary>
            /// Data inicial do período que deseja filtrar (Data Previsão Entrega).
            /// </summary>
            /// <example>01.</example>
            public DateTime? DataInicial { get; set; }

            /// <summary>
            /// Data final do período que deseja filtrar (Data Previsão Entrega).
            /// </summary>
            /// <example>01.</example>
            public DateTime? DataFinal { get; set; }

            /// <summary>
            /// Filtrar por uma ou mais montadoras
            /// </summary>
            /// <example>["001, 002"]</example>
            public List<string> CodigosMontadoras { get; set; }
        }

        /// <summary>
        /// Parametros de saida e detalhe das montagens realizadas.
        /// </summary>
        public record Output
        {
            /// <summary>
            /// Rows come out ordered by assembler name, then date, then assembly order number, then
            /// invoice number, then series. When nothing matches, the list is empty rather than
            /// null.
            /// </summary>
            public List<OutputItem> Montagens { get; set; }
        }

        /// <summary>
        /// Montagens realizadas na busca do período informado.
        /// </summary>
        public record OutputItem
        {
            /// <summary>
            /// Código da montadora
            /// </summary>
            /// <example>000001.</example>
            public string CodigoMontadora { get; set; }

            /// <summary>
            /// Nome da montadora
            /// </summary>
            /// <example>MONTADORA 001.</example>
            public string Montadora { get; set; }

            /// <summary>
            /// Data da montagem
            /// </summary>
            /// <example>24/05/2024.</example>
            public DateTime DataMontagem { get; set; }

            /// <summary>
            /// Numero Ordem da Montagem
            /// </summary>
            /// <example>23232323.</example>
            public int? NumeroOrdemMontagem { get; set; }

            /// <summary>
            /// Código da filial
            /// </summary>
            /// <example>01.</example>
            public string CodigoFilial { get; set; }

            /// <summary>
            /// Número da Nota Fiscal.
            /// </summary>
            /// <example>23232323.</example>
            public string NumeroNotaFiscal { get; set; }

            /// <summary>
            /// Serie
            /// </summary>
            /// <example>232.</example>
            public string Serie { get; set; }

            /// <summary>
            /// Nome do cliente
            /// </summary>
            public string NomeCliente { get; set; }

            /// <summary>
            /// Valor da montagem
            /// </summary>
            /// <example>220,23.</example>
            public decimal Valor { get; set; }
        }

        /// <summary>
        /// The caller owns dbContext, and the class keeps no state between calls. Every outcome is
        /// returned as a ResultadoOperacao: a validation failure, a successful list, or a converted
        /// exception.
        /// </summary>
        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                // Validation happens before any query is built, so an invalid period costs no
                // database round trip.
                if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
                {
                    return ResultadoOperacao<Output>.Falha(erroSistema);
                }
                // The query runs inside the try, so database or translation errors also reach the
                // catch below.
                return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
            }
            catch (Exception excecao)
            {
                // Any exception thrown during validation or the query is turned into a failure
                // result by this helper instead of propagating to the caller.
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
            }
        }

        /// <summary>
        /// Returns true with erroSistema null when the input passes, or false with a filled error.
        /// The only rule checked is the order of the period dates.
        /// </summary>
        private static Boolean _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
        {
            // Passes when either date is missing, so a one-sided or open period is allowed. When
            // both dates are set, DataFinal must be on or after DataInicial; equal dates pass. For
            // example, 10/05 to 09/05 fails. A null input also passes here, because p?.DataInicial
            // is then null.
            ResultadoValidacao<Input> resultadoValidacao =
                new PipelineValidacoes<Input>(input)
                    .Adicionar(
                        p => p?.DataInicial == null || p.DataFinal == null || (p.DataFinal.HasValue && p.DataInicial.HasValue && p.DataFinal >= p.DataInicial),
                        "Período inválido: data final não pode ser menor que a data inicial.")
                    .Executar();

            if (!resultadoValidacao.DadosValidos)
            {
                // Error code E000A is used both as the reported code and as the key for
                // ObterMensagemErro. The validation message replaces the %mensagem placeholder in
                // that text.
                erroSistema =
                    new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem =
                            new ObterMensagemErro()
                                .Executar(
                                    codigoErro: "E000A",
                                    parametros: new Dictionary<String, String>
                                    {
                                        ["%mensagem"] = resultadoValidacao.Mensagem
                                    })
                    };
                return false;
            }
            // The out parameter has to be assigned on the success path too; callers read null as
            // "no error".
            erroSistema = null;
            return true;
        }

        /// <summary>
        /// Builds everything as one deferred IQueryable. The filters and grouping are only composed
        /// here, and the database is queried once, at ToList.
        /// </summary>
        private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
        {
            // These are inner joins. A history row with no matching invoice item, carrier or
            // billing complement is dropped. A history row also repeats once for each invoice item
            // sharing its NumeroOrdem, which is why values are summed after grouping. Only history
            // rows whose TipoHistorico is "6" are kept.
            var resultados =
                dbContext
                    .HistoricosAtendimentosExpedicao
                    .Join(
                        dbContext.ItensNotasFiscaisSaidas,
                        a => a.NumeroOrdem,
                        b => b.NumeroOrdem,
                        (a, b) => new
                        {
                            HistoricoAtendimentoExpedicao = a,
                            ItemNotaFiscalSaida = b
                        })
                    .Join(
                        dbContext.Transportadoras,
                        a => a.HistoricoAtendimentoExpedicao.CodigoTransportadora,
                        b => b.CodigoTran,
                        (a, b) => new
                        {
                            a.HistoricoAtendimentoExpedicao,
                            a.ItemNotaFiscalSaida,
                            Montadora = b
                        })
                    .Join(
                        dbContext.ComplementoNotaFiscalFaturamento,
                        a => a.HistoricoAtendimentoExpedicao.NumeroOrdem,
                        b => b.NumeroDeOrdem,
                        (a, b) => new
                        {
                            a.HistoricoAtendimentoExpedicao,
                            a.ItemNotaFiscalSaida,
                            a.Montadora,
                            ComplementoNotaFiscalFaturamento = b
                        }
                    )
                    .Where(p => p.HistoricoAtendimentoExpedicao.TipoHistorico == "6");

            // A null, empty or whitespace-only branch code means every branch is included.
            if (!string.IsNullOrWhiteSpace(input.CodigoFilial))
            {
                resultados =
                    resultados
                    .Where(p => p.HistoricoAtendimentoExpedicao.CodigoFilial == input.CodigoFilial);
            }

            // The time part of DataInicial is dropped. For example, 24/05/2024 15:00 becomes a
            // lower bound of 24/05/2024 00:00, inclusive.
            if (input.DataInicial.HasValue)
            {
                resultados =
                    resultados
                        .Where(p =>
                            p.HistoricoAtendimentoExpedicao.DataPrevisaoEntrega >= input.DataInicial!.Value.Date
                            );
            }

            // The upper bound is exclusive at the next midnight. For example, a DataFinal of
            // 24/05/2024 15:00 becomes less than 25/05/2024 00:00, so the whole final day is
            // included whatever its time.
            if (input.DataFinal.HasValue)
            {
                resultados =
                    resultados
                        .Where(p =>
                            p.HistoricoAtendimentoExpedicao.DataPrevisaoEntrega < input.DataFinal!.Value.Date.AddDays(1)
                            );
            }

            // A null or empty list applies no assembler filter. The codes are compared against the
            // stored CodigoTransportadora as is, while the output trims trailing spaces from it.
            if (input.CodigosMontadoras?.Count > 0)
            {
                resultados =
                    resultados
                        .Where(p =>
                            input.CodigosMontadoras.Contains(p.HistoricoAtendimentoExpedicao.CodigoTransportadora)
                            );
            }


            // Groups the joined rows so that all item lines of the same invoice, order and
            // customer collapse into one row. Valor1 sums net quantity (Quantidade minus
            // QuantidadeDevolvida) times the product's ValorServico. Valor2 sums net quantity
            // times Preco times PercentualValorServico/100. The final Valor is Valor1 when it is
            // positive, otherwise Valor2. For example, selling 3 and returning 1 at a ValorServico
            // of 50 gives 100. With ValorServico 0, a Preco of 200 and 10 percent gives
            // 2*200*0.10=40.
            var agrupado =
                resultados
                    .GroupBy(p =>
                        new
                        {
                            p.HistoricoAtendimentoExpedicao.CodigoTransportadora,
                            p.Montadora.Nome,
                            p.HistoricoAtendimentoExpedicao.DataPrevisaoEntrega,
                            p.HistoricoAtendimentoExpedicao.NumeroOrdemMontagem,
                            p.HistoricoAtendimentoExpedicao.CodigoFilial,
                            p.ItemNotaFiscalSaida.NumeroNota,
                            p.ItemNotaFiscalSaida.Serie,
                            p.ComplementoNotaFiscalFaturamento.RazaoSocial
                        }
                    )
                    .Select(p => new
                    {
                        p.Key.CodigoTransportadora,
                        p.Key.Nome,
                        p.Key.DataPrevisaoEntrega,
                        p.Key.NumeroOrdemMontagem,
                        p.Key.CodigoFilial,
                        p.Key.NumeroNota,
                        p.Key.Serie,
                        p.Key.RazaoSocial,
                        Valor1 = p.Sum(q => (q.ItemNotaFiscalSaida.Quantidade - q.ItemNotaFiscalSaida.QuantidadeDevolvida) * (decimal)q.ItemNotaFiscalSaida.Produto.ValorServico),
                        Valor2 = p.Sum(q => (q.ItemNotaFiscalSaida.Quantidade - q.ItemNotaFiscalSaida.QuantidadeDevolvida) * q.ItemNotaFiscalSaida.Preco * (q.ItemNotaFiscalSaida.Produto.PercentualValorServico / 100)),
                    })
                    .OrderBy(p => p.Nome)
                    .ThenBy(p => p.DataPrevisaoEntrega)
                    .ThenBy(p => p.NumeroOrdemMontagem)
                    .ThenBy(p => p.NumeroNota)
                    .ThenBy(p => p.Serie)
                    .Select(p => new OutputItem
                    {
                        CodigoMontadora = p.CodigoTransportadora.TrimEnd(),
                        Montadora = p.Nome.TrimEnd(),
                        DataMontagem = p.DataPrevisaoEntrega.Value.Date,
                        NumeroOrdemMontagem = p.NumeroOrdemMontagem,
                        CodigoFilial = p.CodigoFilial,
                        NumeroNotaFiscal = p.NumeroNota.TrimEnd(),
                        Serie = p.Serie.TrimEnd(),
                        NomeCliente = p.RazaoSocial.TrimEnd(),
                        Valor = (p.Valor1 > 0) ? p.Valor1 : p.Valor2
                    })
                    .ToList();

            // The key groups by the full DataPrevisaoEntrega, but DataMontagem keeps only its
            // date. Two entries on the same day with different times therefore appear as separate
            // rows showing the same DataMontagem. Text fields are returned with trailing spaces
            // removed, except CodigoFilial.
            return
                new Output
                {
                    Montagens = agrupado
                };
        }
    }
}
