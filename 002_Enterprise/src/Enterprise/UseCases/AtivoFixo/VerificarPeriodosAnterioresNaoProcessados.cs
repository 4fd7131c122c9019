/*
 * Lists, for each requested branch, the months before a given month that have no processed ICMS
 * fixed-asset credit control record. Executar validates the input first and only then queries the
 * database context. The month range runs from the earliest control record before the requested
 * month, across all branches, up to the month just before it. Each branch/month pair in that range
 * is then matched against that branch's processed records, and only the unmatched pairs are
 * returned. Any exception is turned into a failure result rather than thrown.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.AtivoFixo;
public class VerificarPeriodosAnterioresNaoProcessados : IVerificarPeriodosAnterioresNaoProcessados
{
    /// <summary>
    /// The result is either a validation failure carrying error E000A, a success with the computed
    /// list, or the failure built from a caught exception.
    /// </summary>
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
    {
        try
        {
            if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
                return ResultadoOperacao<Output>.Falha(erroSistema);

            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
        }
        catch (Exception e)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(e);
        }
    }

    private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
    {
        // Together, the two year rules accept only years 1000 through 9999.
        ResultadoValidacao<Input> dadosValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p != null, "Dados de entrada inválidos.")
            .Adicionar(p => p.CodigosFiliais != null && p.CodigosFiliais.Count > 0, "Informe ao menos uma filial.")
            .Adicionar(p => p.Ano > 0, "Informe o ano.")
            .Adicionar(p => p.Ano.ToString().Length == 4, "Informe o ano com 4 dígitos.")
            .Adicionar(p => p.Mes >= 1 && p.Mes <= 12, "Mês inválido.")
            .Executar();

        if (!dadosValidacao.DadosValidos)
        {
            // The pipeline's message is inserted into the E000A text through the %mensagem
            // placeholder.
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>
                {
                    { "%mensagem", dadosValidacao.Mensagem }
                })
            };
            return false;
        }

        erroSistema = null;
        return true;
    }

    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        List<OutputItem> periodosRetorno = new();

        // Both range queries compare against this first day, so any record dated in the requested
        // month or later is left out of the range.
        DateTime primeiroDia = new(input.Ano, input.Mes, 1);

        // The earliest record before the requested month is searched across every branch, not only
        // the requested ones. If there is none, the method returns an empty list.
        DateTime? primeiraDataProcessamento = dbContext.ControleCreditoIcmsAtivoPermanente
            .Where(p => p.MesAnoCalculo < primeiroDia)
            .OrderBy(p => p.MesAnoCalculo)
            .Select(p => p.MesAnoCalculo)
            .FirstOrDefault();

        if (primeiraDataProcessamento != null)
        {
            DateTime primeiraDataPeriodo = primeiraDataProcessamento.GetValueOrDefault();

            DateTime? ultimaDataProcessamento = dbContext.ControleCreditoIcmsAtivoPermanente
                .Where(p => p.MesAnoCalculo < primeiroDia)
                .OrderByDescending(p => p.MesAnoCalculo)
                .Select(p => p.MesAnoCalculo)
                .FirstOrDefault();

            // The range always extends to the month before the requested one. If the request is
            // for month 5 and the records before it span months 2 to 3, the periods are months 2,
            // 3 and 4.
            if (ultimaDataProcessamento < primeiroDia.AddMonths(-1))
                ultimaDataProcessamento = primeiroDia.AddMonths(-1);

            List<DateTime> listaPeriodos = new();
            // The loop starts from the earliest stored value and steps one month at a time, so
            // generated periods keep that value's day and time.
            do
            {
                listaPeriodos.Add(primeiraDataPeriodo);
                primeiraDataPeriodo = primeiraDataPeriodo.AddMonths(1);

            } while (primeiraDataPeriodo <= ultimaDataProcessamento);

            // Processed records for the requested branches are loaded in memory for every date,
            // not only the dates inside the range.
            var listaPeriodosProcessados = dbContext.ControleCreditoIcmsAtivoPermanente
                .Where(p => input.CodigosFiliais.Contains(p.CodigoFilial) && p.MesAnoCalculo != null && p.Processado)
                .Select(p => new { p.CodigoFilial, MesAnoCalculo = p.MesAnoCalculo.Value })
                .ToList();

            var listaFiliais = dbContext.Filiais
                .Where(p => input.CodigosFiliais.Contains(p.CodigoFilial))
                .Select(p => new { p.CodigoFilial, p.Nome })
                .ToList();

            // The always-true join key pairs every period with every requested code. Joining with
            // the branch list then drops codes that have no branch row.
            periodosRetorno = listaPeriodos
                .Join(input.CodigosFiliais, a => true, b => true, (a, b) => new { MesAnoCalculo = a, CodigoFilial = b })
                .Join(listaFiliais, a => a.CodigoFilial, b => b.CodigoFilial, (a, b) => new { a.MesAnoCalculo, Filial = b })
                .GroupJoin(listaPeriodosProcessados,
                    a => new { a.Filial.CodigoFilial, a.MesAnoCalculo },
                    b => new { b.CodigoFilial, b.MesAnoCalculo },
                    (a, b) => new { Periodo = a, PeriodoProcessado = b })
                .SelectMany(p => p.PeriodoProcessado.DefaultIfEmpty(), (a, b) => new { a.Periodo, PeriodoProcessado = b })
                .Where(p => p.PeriodoProcessado == null)
                .Select(p => new OutputItem
                {
                    CodigoFilial = p.Periodo.Filial.CodigoFilial,
                    Nome = p.Periodo.Filial.Nome.TrimEnd(),
                    Mes = p.Periodo.MesAnoCalculo.Month,
                    Ano = p.Periodo.MesAnoCalculo.Year,
                    MesAno = $"{p.Periodo.MesAnoCalculo:MM/yyyy}"
                })
                .OrderBy(p => p.CodigoFilial)
                .ThenBy(p => p.Ano)
                .ThenBy(p => p.Mes)
                .ToList();
        }

        return new Output
        {
            PeriodosAnterioresNaoProcessados = periodosRetorno
        };
    }

    public record Input
    {
        public List<string> CodigosFiliais { get; set; }
        public int Mes { get; set; }
        public int Ano { get; set; }
    }

    public record Output
    {
        public List<OutputItem> PeriodosAnterioresNaoProcessados { get; set; }
    }

    public record OutputItem
    {
        public string CodigoFilial { get; set; }
        public string Nome { get; set; }
        public int Mes { get; set; }
        public int Ano { get; set; }
        public string MesAno { get; set; }
    }
}
