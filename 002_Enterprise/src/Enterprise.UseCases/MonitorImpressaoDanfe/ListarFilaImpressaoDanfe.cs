/*
 * Lists the pending DANFE print-queue entries for a set of branches, optionally narrowed to order
 * numbers ending in chosen digits. Executar first runs the validation pipeline and only then
 * queries. The queue is joined separately with outgoing and incoming notes, and the two results
 * are merged and sorted by order number. Validation failures and any exception become a
 * ResultadoOperacao instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;
using Enterprise.Validacoes;
using Microsoft.EntityFrameworkCore;

namespace Enterprise.UseCases.MonitorImpressaoDanfe;

public class ListarFilaImpressaoDanfe {
    /// <summary>
    /// Incoming notes whose TPO begins with this value are left out of the queue.
    /// </summary>
    private const string PrefixoTpoTransferencia = "9";

    /// <summary>
    /// Validation runs before any database access, and a failed pipeline returns its error result
    /// without querying. The catch also covers exceptions from the queries.
    /// </summary>
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext) {
        try {
            ResultadoValidacao<Input> resultadoValidacoes = _ExecutarValidacoes(input);

            if (!resultadoValidacoes.DadosValidos) {
                return ErrosMonitorImpressaoDanfe.FalhaDeValidacao<Output, Input>(resultadoValidacoes);
            }

            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
        } catch (Exception excecao) {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
        }
    }

    /// <summary>
    /// A null DigitosNumOrd passes E001C because it is treated as an empty list. E001A needs at
    /// least one branch left after normalization.
    /// </summary>
    public ResultadoValidacao<Input> _ExecutarValidacoes(Input input) {
        return new PipelineValidacoes<Input>(input)
            .Adicionar(p => p != null
                , ErrosMonitorImpressaoDanfe.DadosDeEntradaNaoInformados)
            .Adicionar(p => _ObterFiliais(p).Count > 0
                , ErrosMonitorImpressaoDanfe.DoCatalogo<Input>("E001A"), "E001A")
            .Adicionar(p => (p.DigitosNumOrd ?? new List<int>()).All(d => d >= 0 && d <= 9)
                , ErrosMonitorImpressaoDanfe.DoCatalogo<Input>("E001C"), "E001C")
            .Executar();
    }

    private Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext) {
        List<string> filiais = _ObterFiliais(input);
        // Duplicates are removed, so [3, 3, 7] becomes [3, 7]. An empty list means no digit filter
        // is applied later.
        List<int> digitos = (input.DigitosNumOrd ?? new List<int>()).Distinct().ToList();

        List<ItemFilaImpressaoDanfe> itensSaida = _ObterPendentesDeSaida(filiais, digitos, dbContext);
        List<ItemFilaImpressaoDanfe> itensEntrada = _ObterPendentesDeEntrada(filiais, digitos, dbContext);

        // OrderBy is stable, so outgoing items come before incoming items that have the same
        // NumOrd.
        List<ItemFilaImpressaoDanfe> itens = itensSaida
            .Concat(itensEntrada)
            .OrderBy(i => i.NumOrd)
            .ToList();

        return new Output {
            Itens = itens
        };
    }

    /// <summary>
    /// Validation and execution share this normalization, so both see the same branch list. The
    /// input itself may be null here.
    /// </summary>
    private static List<string> _ObterFiliais(Input input) {
        return ChaveFilialMonitorImpressaoDanfe.NormalizarFiliais(input?.Filiais);
    }

    private List<ItemFilaImpressaoDanfe> _ObterPendentesDeSaida(
        List<string> filiais,
        List<int> digitos,
        EnterpriseDBContext dbContext
    ) {
        // The queries are read-only, so no entities are tracked by the context.
        IQueryable<FilaImpressaoDanfe> consultaFila = dbContext.FilaImpressaoDanfe.AsNoTracking();
        IQueryable<NotaFiscalSaida> consultaNotas = dbContext.NotasFiscaisSaidas.AsNoTracking();

        // The inner join drops queue rows that have no matching outgoing note, and it repeats a
        // row once for each note that shares its NumeroOrdem. A null Status is treated as 0, which
        // marks a row as pending.
        var pendentes = consultaFila
            .Join(
                consultaNotas,
                f => f.NumeroOrdem,
                n => n.NumeroOrdem,
                (f, n) => new {
                    f,
                    n
                }
            )
            .Where(
                x => filiais.Contains(x.f.Filial) &&
                (x.f.Status ?? 0) == 0
            );

        var consulta = pendentes
            .Select(x => new {
                x.f.Filial,
                x.f.NumeroOrdem,
                x.f.Formato,
                x.f.ImpressoraDestino,
                x.f.Origem,
                NumeroNota = x.n.NumeroNota,
                Serie = x.n.Serie
            });

        // This keeps rows by the last decimal digit of the order number. For example, 1234 % 10 =
        // 4, so the row is kept when digitos contains 4.
        if (digitos.Count > 0) {
            consulta = consulta.Where(x => digitos.Contains(x.NumeroOrdem % 10));
        }

        // The query runs at ToList. Trimming and building the descriptions then happen in memory
        // on the rows that were fetched.
        return consulta
            .ToList()
            .Select(x => _Montar(x.Filial, x.NumeroOrdem, x.Formato, x.ImpressoraDestino, x.Origem, x.NumeroNota, x.Serie))
            .ToList();
    }

    private List<ItemFilaImpressaoDanfe> _ObterPendentesDeEntrada(
        List<string> filiais,
        List<int> digitos,
        EnterpriseDBContext dbContext
    ) {
        IQueryable<FilaImpressaoDanfe> consultaFila = dbContext.FilaImpressaoDanfe.AsNoTracking();
        IQueryable<NotaFiscalEntrada> consultaNotas = dbContext.NotasFiscaisEntradas.AsNoTracking();

        // Filters the same way as the outgoing query. It also excludes notes whose TPO starts with
        // PrefixoTpoTransferencia.
        var pendentes = consultaFila
            .Join(
                consultaNotas,
                f => f.NumeroOrdem,
                n => n.NumeroOrdem,
                (f, n) => new {
                    f,
                    n
                }
            )
            .Where(
                x => filiais.Contains(x.f.Filial) &&
                (x.f.Status ?? 0) == 0 &&
                !x.n.TPO.StartsWith(PrefixoTpoTransferencia)
            );

        var consulta = pendentes
            .Select(x => new {
                x.f.Filial,
                x.f.NumeroOrdem,
                x.f.Formato,
                x.f.ImpressoraDestino,
                x.f.Origem,
                NumeroNota = x.n.NumeroNota,
                Serie = x.n.Serie
            });

        if (digitos.Count > 0) {
            consulta = consulta.Where(x => digitos.Contains(x.NumeroOrdem % 10));
        }

        return consulta
            .ToList()
            .Select(x => _Montar(x.Filial, x.NumeroOrdem, x.Formato, x.ImpressoraDestino, x.Origem, x.NumeroNota, x.Serie))
            .ToList();
    }

    private static ItemFilaImpressaoDanfe _Montar(
        string filial,
        int numOrd,
        string formato,
        string impressoraDestino,
        string origem,
        string numNota,
        string serie
    ) {
        // Every text field is trimmed and stays null if it was null. DescricaoFormato is resolved
        // from the untrimmed formato. An origin of "M" becomes "Monitor", and any other value,
        // including null, becomes "TradeWin".
        return new ItemFilaImpressaoDanfe {
            Filial = filial?.Trim(),
            NumOrd = numOrd,
            Formato = formato?.Trim(),
            ImpressoraDestino = impressoraDestino?.Trim(),
            Origem = origem?.Trim(),
            NumNota = numNota?.Trim(),
            Serie = serie?.Trim(),
            DescricaoFormato = ModeloDanfeUtil.ResolverPeloFormato(formato).ToString(),
            DescricaoOrigem = (origem ?? "").Trim() == "M" ? "Monitor" : "TradeWin"
        };
    }

    public record Input {
        public List<string> Filiais { get; set; }
        public List<int> DigitosNumOrd { get; set; }
    }

    public record Output {
        /// <summary>
        /// Itens starts as an empty list, so it is never null unless a caller assigns null.
        /// </summary>
        public List<ItemFilaImpressaoDanfe> Itens { get; set; } = new List<ItemFilaImpressaoDanfe>();
    }
}
