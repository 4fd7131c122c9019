/*
 * Looks up outgoing invoices by number, optionally narrowed by branch code and series. Executar
 * first runs the input validations; if they fail it returns a failure with error code E000A and
 * never touches the database. Otherwise it builds a query over NotasFiscaisSaidas and returns the
 * matches, newest first. Any exception thrown along the way is turned into a failure result
 * instead of propagating.
 */
using Enterprise.DB;
using Enterprise.UseCases.Erros;
using Enterprise.Utils;
using Enterprise.Validacoes;

namespace Enterprise.UseCases.MontagemMoveis;

public class ProcurarNotaFiscal : IProcurarNotaFiscal
{
    /// <summary>
    /// Input para o caso de uso.
    /// </summary>
    public record Input
    {
        public string? CodigoFilial { get; set; }
        public string? NumeroNota { get; set; }
        public string? Serie { get; set; }
    }

    /// <summary>
    /// Output do caso de uso.
    /// </summary>
    public record Output
    {
        /// <summary>
        /// Notas fiscais encontradas.
        /// </summary>
        public List<OutputItem>? NotasFiscais { get; set; }
    }

    /// <summary>
    /// Item de nota fiscal do output do caso de uso.
    /// </summary>
    public record OutputItem
    {
        public int NumeroOrdem { get; set; }
        public string? NumeroNota { get; set; }
        public string? Serie { get; set; }
        public string? CodigoFilial { get; set; }
        public decimal ValorContabil { get; set; }
        public DateTime DataEmissao { get; set; }
        public string? HierarquiaNumero { get; set; }
    }

    /// <inheritdoc />
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext)
    {
        try
        {
            // When this returns false, erroSistema has been set, so the failure result always
            // carries an error.
            if (!_ExecutarValidacoes(input, out var erroSistema)) return ResultadoOperacao<Output>.Falha(erroSistema);

            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(input, dbContext));
        }
        catch (Exception ex)
        {
            // Exceptions from the validations or from the query both end up here and are returned
            // as a result.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(ex);
        }
    }

    private static bool _ExecutarValidacoes(Input input, out ErroSistema? erroSistema)
    {
        // NumeroNota is the only required field; CodigoFilial and Serie are optional filters.
        var resultadoValidacao = new PipelineValidacoes<Input>(input)
            .Adicionar(p => p != null, "Dados de entrada inválidos.")
            .Adicionar(p => !string.IsNullOrEmpty(p.NumeroNota), p => "Campo \"NumeroNota\" é obrigatório.")
            .Executar();

        if (!resultadoValidacao.DadosValidos)
        {
            // The pipeline's message is inserted into the E000A text through the %mensagem
            // placeholder.
            erroSistema = new ErroSistema
            {
                CodigoErro = "E000A",
                Mensagem = new ObterMensagemErro().Executar("E000A", new()
                {
                    { "%mensagem", resultadoValidacao.Mensagem! }
                })
            };

            return false;
        }

        erroSistema = null;
        return true;
    }

    /// <summary>
    /// Continua após as validações dos dados de entrada.
    /// </summary>
    private static Output _ContinuarAposValidacoes(Input input, EnterpriseDBContext dbContext)
    {
        var notasFiscaisSaida = dbContext.NotasFiscaisSaidas
            .Where(p => p.NumeroNota == input.NumeroNota);

        // Filters that are only whitespace are skipped, so a Serie of "  " does not restrict the
        // search. NumeroNota is checked only with IsNullOrEmpty, so "  " passes validation and is
        // matched exactly.
        if (!string.IsNullOrWhiteSpace(input.CodigoFilial))
        {
            notasFiscaisSaida = notasFiscaisSaida.Where(p => p.CodigoFilial == input.CodigoFilial);
        }

        if (!string.IsNullOrWhiteSpace(input.Serie))
        {
            notasFiscaisSaida = notasFiscaisSaida.Where(p => p.Serie == input.Serie);
        }

        // Stored values are compared untrimmed, but trailing spaces are trimmed in the output.
        // HierarquiaNumero is taken from TPO. If nothing matches, the result is an empty list.
        var notasFiscais = notasFiscaisSaida
            .OrderByDescending(p => p.DataEmissao)
            .Select(p => new OutputItem
            {
                NumeroOrdem = p.NumeroOrdem,
                NumeroNota = p.NumeroNota.TrimEnd(),
                Serie = p.Serie.TrimEnd(),
                CodigoFilial = p.CodigoFilial.TrimEnd(),
                ValorContabil = p.ValorContabil,
                DataEmissao = p.DataEmissao,
                HierarquiaNumero = p.TPO.TrimEnd()
            })
            .ToList();        

        return new Output
        {
            NotasFiscais = notasFiscais
        };
    }
}
