/*
 * Returns the load numbers of items still pending a transport document, each with its latest
 * reservation date and ordered by load number, wrapped in a success result. Items are filtered
 * through the SemFaturamento, SemCancelamento and ComNumeroDeCarga extensions and must have a
 * blank maintenance status.
 */
using Enterprise.DB;
using Enterprise.Models.Extensions;
using Enterprise.Utils;

namespace Enterprise.UseCases.Carga;

public class ListarCargasPendentes : IListarCargasPendentes
{
    public ResultadoOperacao<Output> Executar(EnterpriseDBContext dbContext)
    {
        try
        {
            return ResultadoOperacao<Output>.Sucesso(_ContinuarAposValidacoes(dbContext));
        }
        catch (Exception excecao)
        {
            // Any exception while building or running the query becomes a failed result rather
            // than propagating.
            return ObterResultadoOperacaoParaExcecao<Output>.Obter(excecao);
        }
    }

    private static Output _ContinuarAposValidacoes(EnterpriseDBContext dbContext)
    {
        var cargasExistentesSemEspelho = dbContext.ItensFaturados
            .SemFaturamento()
                .SemCancelamento()
                    .ComNumeroDeCarga()
                        .Where(p => !dbContext.ItensConhecimentoTransporte.Any(q => q.NumeroLista == p.NumeroCarga && q.ItemOid == p.Item));

        var cargas = cargasExistentesSemEspelho
            .Where(p => string.IsNullOrWhiteSpace(p.SituacaoManutencao))
                .GroupBy(p => p.NumeroCarga)
                    .Select(p => new OutputItem
                    {
                        NumeroCarga = p.Key,
                        DataReserva = p.Max(q => q.DataReserva)
                    })
                        .OrderBy(p => p.NumeroCarga)
                            .ToList()
        ;

        return new Output
        {
            Cargas = cargas
        };
    }

    public record Output
    {
        public List<OutputItem> Cargas { get; set; }
    }

    public record OutputItem
    {
        public int NumeroCarga { get; set; }
        public DateTime? DataReserva { get; set; }
    }
}
