/*
 * Searches invoice products for an Input through the passed context, wrapping
 * PesquisarProdutoNotaFiscal.Output in ResultadoOperacao.
 */
using Enterprise.DB;
using static Enterprise.UseCases.EventoNFe.PesquisarProdutoNotaFiscal;

namespace Enterprise.UseCases.EventoNFe
{
    public interface IPesquisarProdutoNotaFiscal
    {
        ResultadoOperacao<Output> Executar(Input input, EnterpriseDBContext dbContext);
    }
}
