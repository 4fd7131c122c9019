/*
 * Fetches the items of an incoming invoice and returns them as a List of
 * BuscarItensNotaFiscalEntrada.Output rather than a single Output.
 */
using Enterprise.DB;
using static Enterprise.UseCases.NotasFiscaisEntrada.BuscarItensNotaFiscalEntrada;

namespace Enterprise.UseCases.NotasFiscaisEntrada;

public interface IBuscarItensNotaFiscalEntrada
{
    public ResultadoOperacao<List<Output>> Executar(Input input, EnterpriseDBContext dbContext);
}
