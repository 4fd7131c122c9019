/*
 * Checks a branch code, year and month, then asks the injected query provider for that period's
 * fiscal documents, limited to that one branch. Each row is joined to TPOs by matching the note's
 * TPO to HierarquiaNumero and turned into an OutputItem. The two totals are then summed in memory.
 * Failed validation returns an E000A failure before any database work, and a provider error is
 * passed on unchanged. Any exception thrown along the way becomes a failure result through
 * ObterResultadoOperacaoParaExcecao.
 */
using Enterprise.DB;
using Enterprise.UseCases.AtivoFixo;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.AtivoFixo;

public class BuscarNotasFiscaisApuracaoCiap : IBuscarNotasFiscaisApuracaoCiap
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IObterQueryNotasFiscaisApuracaoCiap obterQueryNotasFiscaisApuracaoCiap)
    {
        try
        {
            // Validation comes first so that bad input never reaches the provider or the
            // dbContext.
            if (!_ExecutarValidacoes(input, out ErroSistema erroSistema))
                return ResultadoOperacao<Output>.Falha(erroSistema);

            return _ContinuarAposValidacoes(input, dbContext, obterQueryNotasFiscaisApuracaoCiap);
        }
        catch (Exception ex)
        {
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    private static bool _ExecutarValidacoes(Input input, out ErroSistema erroSistema)
    {
        // The year must be positive and its decimal text exactly four characters long, so 2024
        // passes while 24 or 12024 fails. The month must lie from 1 to 12.
        ResultadoValidacao<Input> resultadoValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p != null, "Dados de entrada inválidos.")
            .Adicionar(p => !string.IsNullOrWhiteSpace(p.CodigoFilial), p => "Campo \"CodigoFilial\" é obrigatório.")
            .Adicionar(p => p.Ano > 0, "Informe o ano.")
            .Adicionar(p => p.Ano.ToString().Length == 4, "Informe o ano com 4 dígitos.")
            .Adicionar(p => p.Mes >= 1 && p.Mes <= 12, "Mês inválido.")
            .Executar();
        if (!resultadoValidacao.DadosValidos)
        {
            // The pipeline's message is placed into the E000A template through the %mensagem
            // placeholder.
            erroSistema = new()
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new Dictionary<string, string>() { ["%mensagem"] = resultadoValidacao.Mensagem })
            };
            return false;
        }

        erroSistema = null;

        return true;
    }

    private static ResultadoOperacao<Output> _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext, IObterQueryNotasFiscaisApuracaoCiap obterQueryNotasFiscaisApuracaoCiap)
    {
        // The single branch is wrapped in a one-item list because the provider takes a list of
        // branch codes.
        ObterQueryNotasFiscaisApuracaoCiap.Input obterQueryNotasFiscaisApuracaoCiapInput = new()
        {
            Mes = input.Mes,
            Ano = input.Ano,
            CodigosFiliais = new List<string>() { input.CodigoFilial }
        };
        var resultadoExecucaoObterQueryNotasFiscaisApuracaoCiap = obterQueryNotasFiscaisApuracaoCiap.Executar(obterQueryNotasFiscaisApuracaoCiapInput, dbContext);
        // A provider error is returned as it is, keeping its own code and message.
        if (resultadoExecucaoObterQueryNotasFiscaisApuracaoCiap.Status == StatusOperacao.ERRO)
            return ResultadoOperacao<Output>.Falha(resultadoExecucaoObterQueryNotasFiscaisApuracaoCiap.Erro);

        var query = resultadoExecucaoObterQueryNotasFiscaisApuracaoCiap.Resultado;

        // This is an inner join, so a note whose TPO matches no TPOs row is left out of both the
        // list and the totals.
        var data = query.Join(dbContext.TPOs, a => a.NotaFiscalSaida.TPO, b => b.HierarquiaNumero, (a, b) => new
        {
            a.NotaFiscalSaida,
            a.NotaFiscalSaidaCfo,
            Tpo = b
        })
        .Select(p => new OutputItem
        {
            CodigoFilial = p.NotaFiscalSaida.CodigoFilial,
            DataEmissao = p.NotaFiscalSaida.DataEmissao,
            NumeroNota = p.NotaFiscalSaida.NumeroNota.TrimEnd(),
            Serie = p.NotaFiscalSaida.Serie.TrimEnd(),
            Modelo = p.NotaFiscalSaida.ModeloNF,
            TpoCodigo = p.Tpo.Codigo.TrimEnd(),
            TpoDescricao = p.Tpo.Nome.TrimEnd(),
            ValorSaida = p.NotaFiscalSaida.ValorContabil,
            ValorSaidaTributada = p.NotaFiscalSaidaCfo.BaseCalculoIcms1
                + p.NotaFiscalSaidaCfo.BaseCalculoIcms2
                + p.NotaFiscalSaidaCfo.BaseCalculoIcms3
                + p.NotaFiscalSaidaCfo.BaseCalculoIcms4
                + p.NotaFiscalSaidaCfo.BaseCalculoIcms5
        })
        .ToList();

        // Both totals are summed over the list already loaded, so they always agree with the items
        // returned. An empty list gives zero for each.
        return ResultadoOperacao<Output>.Sucesso(new()
        {
            NotasFiscais = data,
            ValorTotalSaidas = data.Sum(p => p.ValorSaida),
            ValorTotalSaidasTributadas = data.Sum(p => p.ValorSaidaTributada)
        });
    }

    /// <summary>
    /// CodigoFilial must not be blank, Ano must have four digits and Mes must be from 1 to 12, or
    /// Executar fails with E000A.
    /// </summary>
    public record Input
    {
        public string CodigoFilial { get; set; }
        public int Ano { get; set; }
        public int Mes { get; set; }
    }

    public record Output
    {
        public List<OutputItem> NotasFiscais { get; set; }
        public decimal ValorTotalSaidas { get; set; }
        public decimal ValorTotalSaidasTributadas { get; set; }
    }

    /// <summary>
    /// NumeroNota, Serie, TpoCodigo and TpoDescricao have their trailing spaces removed.
    /// ValorSaidaTributada adds ICMS bases 1 to 5, so bases 100, 50, 0, 0 and 0 give 150.
    /// </summary>
    public record OutputItem
    {
        public string CodigoFilial { get; set; }
        public DateTime DataEmissao { get; set; }
        public string NumeroNota { get; set; }
        public string Serie { get; set; }
        public string Modelo { get; set; }
        public string TpoCodigo { get; set; }
        public string TpoDescricao { get; set; }
        public decimal ValorSaida { get; set; }
        public decimal ValorSaidaTributada { get; set; }
    }
}
