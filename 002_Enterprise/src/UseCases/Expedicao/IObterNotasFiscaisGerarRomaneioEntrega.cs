/*
 * Fetches invoices for building a delivery manifest. Besides the database context, the caller also
 * passes in the IObterDataHoraBD dependency.
 */
using Enterprise.DB;
using static Enterprise.UseCases.Expedicao.ObterNotasFiscaisGerarRomaneioEntrega;

namespace Enterprise.UseCases.Expedicao;

public interface IObterNotasFiscaisGerarRomaneioEntrega
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext, IObterDataHoraBD obterDataHoraBD);
}
