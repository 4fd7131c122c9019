/*
 * Checks a product's CFOP against fuel rules and returns a plain bool rather than an Output
 * record.
 */
using Enterprise.DB;
using static Enterprise.UseCases.NotaFiscalEletronica.ValidarProdutoCFOPCombustivel;

namespace Enterprise.UseCases.NotaFiscalEletronica;

public interface IValidarProdutoCFOPCombustivel
{
    public ResultadoOperacao<bool> Executar(Input input, EnterpriseDBContext dbContext);
}
