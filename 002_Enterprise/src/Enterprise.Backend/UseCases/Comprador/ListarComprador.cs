/*
 * Lists buyers whose name starts with a given prefix and, when a code prefix is given, whose code
 * also starts with it, ordered by code. Executar normalizes the filters and turns any exception
 * into an error result. _ObterNoBanco runs the query and maps each row to Output.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;

namespace Enterprise.UseCases.Comprador;

public class ListarComprador
{
    public ResultadoOperacao<List<Output>?> Executar(
        string nomeComprador,
        string codigoComprador,
        EnterpriseDBContext dbContext
    )
    {
        try
        {
            // Null or whitespace-only filters become empty strings, which the query treats as an
            // absent code filter.
            nomeComprador = !string.IsNullOrWhiteSpace(nomeComprador) ? nomeComprador : string.Empty;
            codigoComprador = !string.IsNullOrWhiteSpace(codigoComprador) ? codigoComprador : string.Empty;

            return this._ObterNoBanco(nomeComprador, codigoComprador, dbContext);
        }
        catch (Exception exception)
        {
            return ObterResultadoOperacaoParaExcecao<List<Output>?>.Obter(exception);
        }
    }


    private ResultadoOperacao<List<Output>?> _ObterNoBanco(
        string nomeComprador,
        string codigoComprador,
        EnterpriseDBContext dbContext
    )
    {
        // An empty code prefix makes the second predicate constant true, so only the name prefix
        // restricts the rows.
        var compradorList = dbContext
            .Compradores.Where(c => c.Nome.StartsWith(nomeComprador))
            .Where(c => codigoComprador != string.Empty ? c.Codigo.StartsWith(codigoComprador) : true)
            .OrderBy(x => x.Codigo)
            .ToList();

        return new ResultadoOperacao<List<Output>?>()
        {
            Status = StatusOperacao.SUCESSO,
            Resultado =
                compradorList != null
                    ? compradorList.Select(x => this._ConverterCompradorParaOutput(x)).ToList()
                    : default,
            Erro = null
        };
    }

    /// <summary>
    /// The name is trimmed on output, and the code is copied as stored.
    /// </summary>
    private Output _ConverterCompradorParaOutput(Models.Comprador compradorModel) =>
        new()
        {
            Codigo = compradorModel.Codigo,
            Nome = compradorModel.Nome?.Trim()
        };

    public class Output
    {
        public string Codigo { get; set; } = default!;
        public string Nome { get; set; } = default!;
    }
}
