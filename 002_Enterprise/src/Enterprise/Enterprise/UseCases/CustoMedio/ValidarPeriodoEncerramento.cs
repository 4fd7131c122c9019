/*
 * Checks whether a month can be closed by finding entry and exit invoices whose items are not
 * marked as having their average cost updated. Executar validates the year and month and builds a
 * range from the first day of the month up to, but excluding, the first day of the next. For the
 * selected validation type it then collects one OutputItem per distinct branch, note number and
 * series. PeriodoValido is true only when nothing was collected.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

#nullable disable

namespace Enterprise.UseCases.CustoMedio
{
    /// <summary>
    /// Lista as notas do mês cujos itens ainda não tiveram o custo médio atualizado.
    /// </summary>
    public class ValidarPeriodoEncerramento : IValidarPeriodoEncerramento
    {
        /// <summary>
        /// Selects which checks run. Both current values run the same average-cost check.
        /// </summary>
        public enum TipoValidacao
        {
            Todas = 0,
            NotasCustoMedioNaoProcessado = 1
        }

        public record Input
        {
            public int Ano { get; set; }
            public int Mes { get; set; }
            public TipoValidacao TipoValidacao { get; set; }
        }

        public record Output
        {
            /// <summary>Verdadeiro quando nenhuma validação encontrou pendência.</summary>
            public bool PeriodoValido { get; set; }
            public List<OutputItem> Itens { get; set; } = new();
        }

        public record OutputItem
        {
            public string CodigoFilial { get; set; }
            public string NumeroNota { get; set; }
            public string Serie { get; set; }
            /// <summary>"E" entrada, "S" saída.</summary>
            public string Tipo { get; set; }
            public string Mensagem { get; set; }
        }

        public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
        {
            try
            {
                var validacao = new PipelineValidacoes<Input>(input)
                    .Adicionar(p => p.Ano >= 1900 && p.Ano <= 9999, p => $"Ano [{p.Ano}] inválido.")
                    .Adicionar(p => p.Mes >= 1 && p.Mes <= 12, p => $"Mês [{p.Mes}] inválido.")
                    .Executar();

                if (!validacao.DadosValidos)
                {
                    return ResultadoOperacao<Output>.Falha(new ErroSistema
                    {
                        CodigoErro = "E000A",
                        Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string> { ["%mensagem"] = validacao.Mensagem })
                    });
                }

                var inicio = new DateTime(input.Ano, input.Mes, 1);
                // Comparisons use < fim, so the whole last day is included whatever its time. For
                // example, Mes 12 gives fim as January 1 of the following year.
                var fim = inicio.AddMonths(1);
                var itens = new List<OutputItem>();

                // Any other TipoValidacao value collects nothing, which makes PeriodoValido true.
                if (input.TipoValidacao is TipoValidacao.Todas or TipoValidacao.NotasCustoMedioNaoProcessado)
                {
                    const string mensagem = "Nota sem cálculo do custo médio processado.";

                    // Entry items are filtered by DataChegada, while exit items below are filtered
                    // by DataEmissao.
                    itens.AddRange(dbContext.ItensNotasFiscaisEntradas
                        .Where(p => p.DataChegada >= inicio && p.DataChegada < fim)
                        .Where(p => p.CustoMedioAtualizado != true)
                        .Select(p => new { p.CodigoFilial, p.NumeroNota, p.Serie })
                        .Distinct()
                        .AsEnumerable()
                        .Select(p => new OutputItem { CodigoFilial = p.CodigoFilial?.TrimEnd(), NumeroNota = p.NumeroNota?.TrimEnd(), Serie = p.Serie?.TrimEnd(), Tipo = "E", Mensagem = mensagem }));

                    // != true selects rows whose flag is null as well as false. Distinct runs in
                    // the database on the untrimmed columns, so a note with many pending items
                    // appears once. TrimEnd is applied only after AsEnumerable, in memory.
                    itens.AddRange(dbContext.ItensNotasFiscaisSaidas
                        .Where(p => p.DataEmissao >= inicio && p.DataEmissao < fim)
                        .Where(p => p.CustoMedioAtualizado != true)
                        .Select(p => new { p.CodigoFilial, p.NumeroNota, p.Serie })
                        .Distinct()
                        .AsEnumerable()
                        .Select(p => new OutputItem { CodigoFilial = p.CodigoFilial?.TrimEnd(), NumeroNota = p.NumeroNota?.TrimEnd(), Serie = p.Serie?.TrimEnd(), Tipo = "S", Mensagem = mensagem }));
                }

                // For example, two pending entry notes and no exit notes give Count 2 and
                // PeriodoValido false.
                return ResultadoOperacao<Output>.Sucesso(new Output { PeriodoValido = itens.Count == 0, Itens = itens });
            }
            catch (Exception ex)
            {
                return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
            }
        }
    }
}
