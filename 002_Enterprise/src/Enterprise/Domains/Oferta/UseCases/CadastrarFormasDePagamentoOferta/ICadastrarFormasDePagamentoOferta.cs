/*
 * Declares the single entry point for linking payment forms to an offer, taking the input, a
 * database context and a transaction context and returning an operation result.
 */
namespace Enterprise.UseCases.Oferta;
using System.Diagnostics.CodeAnalysis;
using DB;
using DB.TransactionContext;

[SuppressMessage("Style", "IDE1006:Estilos de nomenclatura", Justification = "<Pendente>")]
public interface ICadastrarFormasDePagamentoOferta
{
    /// <summary>
    /// Vincular forma de pagamento a oferta
    /// </summary>
    public ResultadoOperacao<CadastrarFormasDePagamentoOfertaOutput> Executar(CadastrarFormasDePagamentoOfertaInput filtros, EnterpriseDBContext dbContext, ITransactionContext transactionContext);
}
