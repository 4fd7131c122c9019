/*
 * Lists deliveries with furniture assembly pending in a given period, with how many days have
 * passed since each delivery. Executar validates the period first and returns an E000A failure
 * when it is not valid. Otherwise it builds a LINQ query over expeditions and their related
 * service history, carrier, outgoing invoice and invoice complement rows, and applies the optional
 * filters. It then groups the rows into one item per delivery and reads them into memory. The day
 * count is added afterwards from the database's current date.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MontagemMoveis;

public class ObterMontagensPendentes : IObterMontagensPendentes
{
    /// <summary>
    /// Every filter is optional: a blank CodigoFilial, a null date or an empty CodigosMontadoras
    /// list leaves that filter out of the query.
    /// </summary>
    public record Input
    {
        public string? CodigoFilial { get; set; }
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        /// <summary>
        /// Declared non-nullable, but the query checks it with a null-conditional, so a null list
        /// simply skips the carrier filter.
        /// </summary>
        public List<string> CodigosMontadoras { get; set; }
    }

    public record Output
    {
        public List<OutputItem>? Montagens { get; set; } 
    }

    public record OutputItem
    {
        public string? CodigoMontadora { get; set; }
        public string? Montadora { get; set; }
        public DateTime DataEntrega { get; set; }
        public int NumeroPedido { get; set; }
        public string? CodigoFilial { get; set; }
        public string? NumeroNotaFiscal { get; set; }
        public string? Serie { get; set; }
        public int? NumeroOrdemMontagem { get; set; }
        public string? NomeCliente { get; set; }
        public string? Responsavel { get; set; }
        /// <summary>
        /// Not filled by the query; it is set in memory after the rows are read.
        /// </summary>
        public int Dias { get; set; } 

    }

    /// <summary>
    /// Any exception thrown by validation or by the query is turned into a failed ResultadoOperacao
    /// by ObterResultadoOperacaoParaExcecao, so callers get a result object instead of an
    /// exception.
    /// </summary>
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
    {
        try
        {
            if (!_ExecutarValidacoes(input, out var erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema);
            }

            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext, obterDataHoraBD));
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
    {
        // The rule passes when the input is null, when either date is missing, or when DataFinal
        // is on or after DataInicial. Only a fully given, reversed period fails, for example 10/03
        // to 05/03.
        var resultadoValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p is null
                || p.DataInicial is null
                || p.DataFinal is null
                || ((p.DataFinal >= p.DataInicial) && (p.DataInicial <= p.DataFinal)),
                "Período inválido: data final não pode ser menor que a data inicial."
            ).Executar();

        if (!resultadoValidacao.DadosValidos)
        {
            // The validation message is put into the E000A template through its %mensagem
            // placeholder.
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar(
                    "E000A",
                    new Dictionary<string, string>()
                        { { "%mensagem", resultadoValidacao.Mensagem! } })
            };

            return false;
        }

        erroSistema = null;
        return true;
    }

    /// <summary>
    /// Wraps the database clock call in MemoizeOneArgument, keyed on the context and clock pair.
    /// The field is static, so the wrapper is shared by every call of this class.
    /// </summary>
    static readonly Func<(EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD), DateTime> _ObterDataHoraAtual =
    new MemoizeOneArgument<(EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD), DateTime>(p =>
    {
        var (dbContext, obterDataHoraBD) = p;
        return obterDataHoraBD.Executar(dbContext);
    }).Memoize();

    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD)
    {
        // These are inner joins, so an expedition with no matching history, carrier, invoice or
        // invoice complement row is dropped. Only history types "4" and "5" with a non-blank
        // delivery responsible are kept.
        var consulta = dbContext.Expedicoes
                             .Join(dbContext.HistoricosAtendimentosExpedicao,
                             a => a.NumeroOrdemNota, b => b.NumeroOrdem,
                             (expedicao, historicoAtendimentoExpedicao) => new {Expedicao = expedicao, HistoricoAtendimentoExpedicao = historicoAtendimentoExpedicao})
                             .Join(dbContext.Transportadoras,
                             a => a.HistoricoAtendimentoExpedicao.CodigoTransportadora, b => b.CodigoTran,
                             (a, transportadora) => new{a.Expedicao, a.HistoricoAtendimentoExpedicao, Montadora = transportadora})
                             .Join(dbContext.NotasFiscaisSaidas,
                             a => a.Expedicao.NumeroOrdemNota, b => b.NumeroOrdem,
                             (a, notaFiscalSaida) => new {a.Expedicao, a.HistoricoAtendimentoExpedicao, a.Montadora, NotaFiscalSaida = notaFiscalSaida })
                             .Join(dbContext.ComplementoNotaFiscalFaturamento,
                             a => a.NotaFiscalSaida.NumeroOrdem, b => b.NumeroDeOrdem,
                             (a, complementoNotaFiscalFaturamento) => new
                             {
                                 a.Expedicao,
                                 a.HistoricoAtendimentoExpedicao,
                                 a.Montadora,
                                 a.NotaFiscalSaida,
                                 complementoNotaFiscalFaturamento
                             }).Where(p => new[] { "4", "5" }.Contains(p.Expedicao.TipoHistorico))
                             .Where(p => !string.IsNullOrWhiteSpace(p.HistoricoAtendimentoExpedicao.ResponsavelEntrega));

        if (!string.IsNullOrWhiteSpace(input.CodigoFilial))
        {
            consulta = consulta.Where(p => p.Expedicao.CodigoFilial == input.CodigoFilial);
        }

        if (input.DataInicial.HasValue)
        {
            // Uses midnight of the start day, so a time of day passed in DataInicial does not
            // exclude earlier deliveries on that same day.
            consulta = consulta.Where(p => p.Expedicao.DataEntrega >= input.DataInicial.Value.Date);
        }

        if (input.DataFinal.HasValue)
        {
            // The bound is exclusive and set at the next midnight, so the whole final day is
            // included. For example, DataFinal 10/03 15:30 gives DataEntrega < 11/03 00:00.
            consulta = consulta.Where(p => p.Expedicao.DataEntrega < input.DataFinal.Value.Date.AddDays(1));
        }

        // For a null list the null-conditional Count gives null, and null > 0 is false, so this
        // branch is skipped.
        if (input.CodigosMontadoras?.Count > 0)
        {
            consulta = consulta.Where(p => input.CodigosMontadoras.Contains(p.HistoricoAtendimentoExpedicao.CodigoTransportadora));
        }

        // Groups the joined rows into one row per delivery, using the invoice, branch, customer,
        // carrier and responsible as the key. Several history rows for the same delivery collapse
        // into one, keeping the highest NumeroOrdemMontagem. The text fields are trimmed at the
        // end to drop trailing spaces. ToList runs the query once, before the day count is worked
        // out.
        var query = consulta
                             .OrderBy(p => p.HistoricoAtendimentoExpedicao.CodigoTransportadora)
                             .ThenBy(p => p.Expedicao.DataEntrega)
                             .ThenBy(p => p.Expedicao.NumeroNota)
                             .ThenBy(p => p.Expedicao.Serie)
                             .GroupBy(p => new
                             {
                                 NumeroPedido = p.NotaFiscalSaida.NumeroPedido,
                                 NumeroOrdemNota = p.Expedicao.NumeroOrdemNota,
                                 CodigoFilial = p.Expedicao.CodigoFilial,
                                 DataEntrega = p.Expedicao.DataEntrega,
                                 NumeroNota = p.Expedicao.NumeroNota,
                                 Serie = p.Expedicao.Serie,
                                 RazaoSocial = p.complementoNotaFiscalFaturamento.RazaoSocial,
                                 CodigoTransportadora = p.HistoricoAtendimentoExpedicao.CodigoTransportadora,
                                 Nome = p.Montadora.Nome,
                                 ResponsavelEntrega = p.HistoricoAtendimentoExpedicao.ResponsavelEntrega,
                             }).Select(p => new
                             {
                                 p.Key.NumeroPedido,
                                 p.Key.NumeroOrdemNota,
                                 p.Key.CodigoFilial,
                                 p.Key.DataEntrega,
                                 p.Key.NumeroNota,
                                 p.Key.Serie,
                                 p.Key.RazaoSocial,
                                 p.Key.CodigoTransportadora,
                                 p.Key.Nome,
                                 p.Key.ResponsavelEntrega,
                                 NumeroOrdemMontagem = p.Max(q => q.HistoricoAtendimentoExpedicao.NumeroOrdemMontagem)
                             }).Select(p => new OutputItem()
                             {
                                 CodigoMontadora = p.CodigoTransportadora.TrimEnd(),
                                 Montadora = p.Nome.TrimEnd(),
                                 DataEntrega = p.DataEntrega,
                                 NumeroPedido = p.NumeroPedido,
                                 CodigoFilial = p.CodigoFilial,
                                 NumeroNotaFiscal = p.NumeroNota.TrimEnd(),
                                 Serie = p.Serie.TrimEnd(),
                                 NumeroOrdemMontagem = p.NumeroOrdemMontagem,
                                 NomeCliente = p.RazaoSocial.TrimEnd(),
                                 Responsavel = p.ResponsavelEntrega.TrimEnd()
                             }).ToList();

        var result = query.Select(p =>
        {
            // An empty with expression makes a copy of the record, so Dias is set on the copy and
            // not on the item read from the query.
            var montagens = p with { };
            // Subtracts whole dates, ignoring the time of day. A delivery on 10/03 read on 15/03
            // gives 5, and a delivery date after today gives a negative number.
            montagens.Dias = (_ObterDataHoraAtual((dbContext, obterDataHoraBD)).Date
                                        - p.DataEntrega.Date).Days;
            return montagens;
        }).ToList();

        return new Output { Montagens = result };
    }
}
