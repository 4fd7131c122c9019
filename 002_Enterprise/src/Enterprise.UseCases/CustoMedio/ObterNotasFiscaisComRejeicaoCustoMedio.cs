/*
 * Lists average-cost rejections for inbound and outbound invoices, filtered by an optional date
 * range, status and reason. Executar validates the input first and returns a failure without
 * querying if validation fails. Otherwise two parallel queries are built: rejections of type "E"
 * joined to inbound invoices, and rejections of type "S" joined to outbound invoices. Each query
 * is grouped into one row per invoice, reason and status, and the two are concatenated, sorted and
 * materialized by the single ToList call. Any exception raised on this path is converted into a
 * failure result by the Utils helper instead of propagating.
 */
namespace Enterprise.UseCases.CustoMedio;

public class ObterNotasFiscaisComRejeicaoCustoMedio : IObterNotasFiscaisComRejeicaoCustoMedios
{
    /// <summary>
    /// Entry point: returns Falha with the validation error, or Sucesso with the sorted rows, and
    /// turns exceptions from validation or query execution into a result value.
    /// </summary>
    public ResultadoOperacao<Output> Executar(Input input, DB.EnterpriseDBContext dbContext)
    {
        try
        {
            // When this returns false, erroSistema has been set, which is why the null-forgiving
            // operator is used below.
            if (!_ExecutarValidacoes(input, out var erroSistema))
            {
                return ResultadoOperacao<Output>.Falha(erroSistema!);
            }

            var output = _ContinuarAposValidacoes(input, dbContext);

            return ResultadoOperacao<Output>.Sucesso(output);
        }
        catch (Exception excecao)
        {
            return Utils.ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
        }
    }

    /// <summary>
    /// Runs two rules: the input must not be null, and when both dates are given the initial date
    /// must not be after the final one. If either date is missing, the range rule passes, so a
    /// range open at one end is accepted.
    /// </summary>
    private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
    {
        var resultadoValidacao = new Validacoes.PipelineValidacoes<Input>(input)
            .Adicionar(p => p != null, "Dados de entrada inválidos.")
            .Adicionar(p =>
                p.DataInicial.HasValue && p.DataFinal.HasValue ?
                    p.DataInicial <= p.DataFinal :
                    true, "Data inicial deve ser menor ou igual a data final.")
            .Executar();

        if (!resultadoValidacao.DadosValidos)
        {
            // The pipeline's message is placed into the text for code E000A by replacing the
            // %mensagem placeholder, so the caller sees which rule failed.
            erroSistema = new ErroSistema()
            {
                CodigoErro = "E000A",
                Mensagem = new Erros.ObterMensagemErro().Executar("E000A",
                    new Dictionary<string, string>() { { "%mensagem", resultadoValidacao.Mensagem } })
            };
            return false;
        }

        erroSistema = null;
        return true;
    }

    private static Output _ContinuarAposValidacoes(Input input, DB.EnterpriseDBContext dbContext)
    {
        // Both calls only compose queries; no database access happens until ToList below.
        var notasEntradaQuery = _ObterNotasEntrada(input, dbContext);
        var notasSaidaQuery = _ObterNotasSaida(input, dbContext);

        // Concat requires both halves to project the same OutputItem shape. Rows are ordered by
        // their earliest rejection time and then by branch; rows that tie on both have no defined
        // order.
        var itens = notasEntradaQuery.Concat(notasSaidaQuery)
            .OrderBy(p => p.DataHoraRejeicao)
            .ThenBy(p => p.CodigoFilial)
            .ToList();

        var output = new Output()
        {
            Itens = itens
        };

        return output;
    }

    private static IQueryable<OutputItem> _ObterNotasEntrada(Input input, DB.EnterpriseDBContext dbContext)
    {
        // Restricts to inbound rejections; _ObterNotasSaida uses "S" for the outbound side.
        var rejeicoesQuery = dbContext.RejeicoesCustoOnline.Where(p => p.Tipo == "E");

        if (input.DataInicial.HasValue)
        {
            // The lower bound is midnight of the initial day, so any time component of DataInicial
            // is ignored.
            rejeicoesQuery = rejeicoesQuery.Where(p => p.Data >= input.DataInicial.Value.Date);
        }

        if (input.DataFinal.HasValue)
        {
            // The upper bound is midnight of the day after DataFinal, compared with strict
            // less-than, so the whole final day is included. For example, a DataFinal at 15:30
            // still admits a rejection at 23:59 on that day.
            rejeicoesQuery = rejeicoesQuery.Where(p => p.Data < input.DataFinal.Value.Date.AddDays(1));
        }

        if (input.Situacao.HasValue)
        {
            rejeicoesQuery = rejeicoesQuery.Where(p => p.Situacao == input.Situacao.Value);
        }

        if (input.CodigoMotivo.HasValue)
        {
            // The enum is cast to int because the rejection's CodigoMotivo is compared as an int.
            rejeicoesQuery = rejeicoesQuery.Where(p => p.CodigoMotivo == (int)input.CodigoMotivo.Value);
        }

        // These are inner joins, so a rejection with no matching invoice, supplier or TPO row is
        // dropped from the result.
        var query = from rejeicao in rejeicoesQuery
                    join notaFiscal in dbContext.NotasFiscaisEntradas on rejeicao.NumeroOrdem equals notaFiscal.NumeroOrdem
                    join fornecedor in dbContext.Pessoas on notaFiscal.OidFornecedor equals fornecedor.Oid
                    join tpo in dbContext.TPOs on notaFiscal.TPO equals tpo.HierarquiaNumero
                    select new
                    {
                        RejeicaoCustoOnline = rejeicao,
                        NotaFiscalEntrada = notaFiscal,
                        Fornecedor = fornecedor,
                        TPO = tpo
                    };

        // The key combines invoice fields with the rejection's reason and status. An invoice
        // rejected for two reasons therefore yields two rows, and one rejected with two statuses
        // also yields two rows.
        var groupedQuery = from p in query
                          group p by new
                          {
                              p.NotaFiscalEntrada.CodigoFilial,
                              p.NotaFiscalEntrada.NumeroOrdem,
                              p.NotaFiscalEntrada.NumeroNota,
                              p.NotaFiscalEntrada.Serie,
                              p.RejeicaoCustoOnline.Tipo,
                              p.NotaFiscalEntrada.DataChegada,
                              p.NotaFiscalEntrada.TPO,
                              p.TPO.Codigo,
                              NomeTpo = p.TPO.Nome,
                              Nome = p.Fornecedor.Nome,
                              p.NotaFiscalEntrada.ValorContabil,
                              p.RejeicaoCustoOnline.CodigoMotivo,
                              Motivo = p.RejeicaoCustoOnline.MotivoRejeicaoCustoMedio.Motivo,
                              p.RejeicaoCustoOnline.Situacao
                          } into g
                          select new OutputItem
                          {
                              CodigoFilial = g.Key.CodigoFilial,
                              DataHoraRejeicao = g.Min(q => q.RejeicaoCustoOnline.Data),
                              NumeroOrdem = g.Key.NumeroOrdem,
                              NumeroNota = g.Key.NumeroNota,
                              Serie = g.Key.Serie,
                              NotaFiscal = g.Key.NumeroNota.Trim() + "/" + g.Key.Serie,
                              Tipo = g.Key.Tipo,
                              DataNotaFiscal = g.Key.DataChegada,
                              Tpo = g.Key.TPO,
                              CodigoNomeTpo = g.Key.Codigo.Trim() + "-" + g.Key.NomeTpo,
                              Fornecedor = g.Key.Nome,
                              ValorContabil = g.Key.ValorContabil,
                              CodigoMotivo = (CodigoMotivoRejeicaoCustoMedio?)g.Key.CodigoMotivo,
                              Motivo = g.Key.Motivo,
                              Situacao = g.Key.Situacao,
                              SituacaoDescricao =
                                g.Key.Situacao == SituacaoRejeicaoCustoOnline.EnviadoParaReprocessamento ? "Enviado para reprocessamento" :
                                g.Key.Situacao == SituacaoRejeicaoCustoOnline.DispensadoRecalculo ? "Dispensado recálculo" :
                                "Aguardando análise",
                              QuantidadeItens = g.Select(q => q.RejeicaoCustoOnline.Item).Distinct().Count(),
                              QuantidadeHistorico = g.Select(q => q.RejeicaoCustoOnline.Historico).Where(q => !string.IsNullOrWhiteSpace(q)).Distinct().Count()
                          };

        return groupedQuery;
    }

    /// <summary>
    /// Mirrors _ObterNotasEntrada for outbound invoices. It filters on type "S", joins Pessoas
    /// through CodigoCliente, and uses DataEmissao as the invoice date. The filters and projection
    /// must stay identical in shape for the Concat to work.
    /// </summary>
    private static IQueryable<OutputItem> _ObterNotasSaida(Input input, DB.EnterpriseDBContext dbContext)
    {
        var rejeicoesQuery = dbContext.RejeicoesCustoOnline.Where(p => p.Tipo == "S");

        if (input.DataInicial.HasValue)
        {
            rejeicoesQuery = rejeicoesQuery.Where(p => p.Data >= input.DataInicial.Value.Date);
        }

        if (input.DataFinal.HasValue)
        {
            rejeicoesQuery = rejeicoesQuery.Where(p => p.Data < input.DataFinal.Value.Date.AddDays(1));
        }

        if (input.Situacao.HasValue)
        {
            rejeicoesQuery = rejeicoesQuery.Where(p => p.Situacao == input.Situacao.Value);
        }

        if (input.CodigoMotivo.HasValue)
        {
            rejeicoesQuery = rejeicoesQuery.Where(p => p.CodigoMotivo == (int)input.CodigoMotivo.Value);
        }

        var query = from rejeicao in rejeicoesQuery
                    join notaFiscal in dbContext.NotasFiscaisSaidas on rejeicao.NumeroOrdem equals notaFiscal.NumeroOrdem
                    join destinatario in dbContext.Pessoas on notaFiscal.CodigoCliente equals destinatario.Oid
                    join tpo in dbContext.TPOs on notaFiscal.TPO equals tpo.HierarquiaNumero
                    select new
                    {
                        RejeicaoCustoOnline = rejeicao,
                        NotaFiscalSaida = notaFiscal,
                        Destinatario = destinatario,
                        TPO = tpo
                    };

        var groupedQuery = from p in query
                          group p by new
                          {
                              p.NotaFiscalSaida.CodigoFilial,
                              p.NotaFiscalSaida.NumeroOrdem,
                              p.NotaFiscalSaida.NumeroNota,
                              p.NotaFiscalSaida.Serie,
                              p.RejeicaoCustoOnline.Tipo,
                              p.NotaFiscalSaida.DataEmissao,
                              p.NotaFiscalSaida.TPO,
                              p.TPO.Codigo,
                              NomeTpo = p.TPO.Nome,
                              Nome = p.Destinatario.Nome,
                              p.NotaFiscalSaida.ValorContabil,
                              p.RejeicaoCustoOnline.CodigoMotivo,
                              Motivo = p.RejeicaoCustoOnline.MotivoRejeicaoCustoMedio.Motivo,
                              p.RejeicaoCustoOnline.Situacao
                          } into g
                          select new OutputItem
                          {
                              CodigoFilial = g.Key.CodigoFilial,
                              DataHoraRejeicao = g.Min(q => q.RejeicaoCustoOnline.Data),
                              NumeroOrdem = g.Key.NumeroOrdem,
                              NumeroNota = g.Key.NumeroNota,
                              Serie = g.Key.Serie,
                              NotaFiscal = g.Key.NumeroNota.Trim() + "/" + g.Key.Serie,
                              Tipo = g.Key.Tipo,
                              DataNotaFiscal = g.Key.DataEmissao,
                              Tpo = g.Key.TPO,
                              CodigoNomeTpo = g.Key.Codigo.Trim() + "-" + g.Key.NomeTpo,
                              Fornecedor = g.Key.Nome,
                              ValorContabil = g.Key.ValorContabil,
                              CodigoMotivo = (CodigoMotivoRejeicaoCustoMedio?)g.Key.CodigoMotivo,
                              Motivo = g.Key.Motivo,
                              Situacao = g.Key.Situacao,
                              SituacaoDescricao =
                                g.Key.Situacao == SituacaoRejeicaoCustoOnline.EnviadoParaReprocessamento ? "Enviado para reprocessamento" :
                                g.Key.Situacao == SituacaoRejeicaoCustoOnline.DispensadoRecalculo ? "Dispensado recálculo" :
                                "Aguardando análise",
                              QuantidadeItens = g.Select(q => q.RejeicaoCustoOnline.Item).Distinct().Count(),
                              QuantidadeHistorico = g.Select(q => q.RejeicaoCustoOnline.Historico).Where(q => !string.IsNullOrWhiteSpace(q)).Distinct().Count()
                          };

        return groupedQuery;
    }

    /// <summary>
    /// Every filter is optional; a null value applies no restriction on that field.
    /// </summary>
    public record Input
    {
        public DateTime? DataInicial { get; set; }
        public DateTime? DataFinal { get; set; }
        public SituacaoRejeicaoCustoOnline? Situacao { get; set; }
        public CodigoMotivoRejeicaoCustoMedio? CodigoMotivo { get; set; }
    }

    public record Output
    {
        public List<OutputItem> Itens { get; set; }
    }

    /// <summary>
    /// One row per invoice, reason and status group, built by either the inbound or the outbound
    /// query.
    /// </summary>
    public record OutputItem
    {
        public string? CodigoFilial { get; set; }
        public DateTime? DataHoraRejeicao { get; set; }
        public int NumeroOrdem { get; set; }
        public string? NumeroNota { get; set; }
        public string? Serie { get; set; }
        public string? NotaFiscal { get; set; }
        /// <summary>
        /// Holds "E" for inbound rows or "S" for outbound rows, taken from the grouping key.
        /// </summary>
        public string? Tipo { get; set; }
        public DateTime? DataNotaFiscal { get; set; }
        public string? Tpo { get; set; }
        public string? CodigoNomeTpo { get; set; }
        public string? Fornecedor { get; set; }
        public decimal ValorContabil { get; set; }
        public CodigoMotivoRejeicaoCustoMedio? CodigoMotivo { get; set; }
        public string? Motivo { get; set; }
        public SituacaoRejeicaoCustoOnline? Situacao { get; set; }
        public string? SituacaoDescricao { get; set; }
        /// <summary>
        /// The number of distinct items rejected within this group.
        /// </summary>
        public int QuantidadeItens { get; set; }
        /// <summary>
        /// The number of distinct non-blank history texts within this group.
        /// </summary>
        public int QuantidadeHistorico { get; set; }
    }
}
