/*
 * Returns every sales area sorted by description as id-and-description records, with no
 * transaction or validation; any exception becomes an error result.
 */
using Enterprise.DB;
using Enterprise.Models;
using Enterprise.Utils;

namespace Enterprise.UseCases.AreasDeVendas;

public class ListarAreasDeVendas
{
    public ResultadoOperacao<List<Output>> Executar(EnterpriseDBContext dbContext)
    {
        try
        {
            return _ObterNoBanco(dbContext);
        }
        catch (Exception excecao)
        {
            return ObterResultadoOperacaoParaExcecao<List<Output>>.Obter(excecao);
        }
    }

    private ResultadoOperacao<List<Output>> _ObterNoBanco(EnterpriseDBContext dbContext)
    {
        // The query sorts by the stored, untrimmed description.
        var areasDeVendas = dbContext.AreasDeVendas
            .OrderBy(x => x.Descricao)
            .ToList();

        return new ResultadoOperacao<List<Output>>()
        {
            Status = StatusOperacao.SUCESSO,
            Resultado = areasDeVendas != null ? areasDeVendas.Select(x => _ConverterAreasDeVendasParaOutput(x)).ToList() : null,
            Erro = null
        };
    }

    /// <summary>
    /// The description is trimmed, and a null description stays null through the ?. operator.
    /// </summary>
    private Output _ConverterAreasDeVendasParaOutput(AreaDeVendas areaDeVendas)
    {
        return new Output
        {
            IndetificadorAreaDeVendas = areaDeVendas.IndetificadorAreaDeVendas,
            Descricao = areaDeVendas.Descricao?.Trim()
        };
    }

    public class Output
    {
        public int IndetificadorAreaDeVendas { get; set; }
        public string Descricao { get; set; }
    }
}
