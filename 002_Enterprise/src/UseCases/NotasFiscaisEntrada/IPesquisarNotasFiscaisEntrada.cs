/*
 * Searches incoming invoices for an Input and returns PesquisarNotasFiscaisEntrada.Output through
 * the supplied database context.
 */
using Enterprise.DB;
using static Enterprise.UseCases.NotasFiscaisEntrada.PesquisarNotasFiscaisEntrada;

namespace Enterprise.UseCases.NotasFiscaisEntrada;

public interface IPesquisarNotasFiscaisEntrada
{
    public ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext);
}
