
/*
 * Contract that maps AtualizarFilialEntradaNoPedidoDeVendaInput and a database context to its
 * Output, with nullable annotations disabled in this file.
 */
#nullable disable

namespace Enterprise.UseCases.Compras
{
	public interface IAtualizarFilialEntradaNoPedidoDeVenda
	{
		ResultadoOperacao<AtualizarFilialEntradaNoPedidoDeVendaOutput> Executar(AtualizarFilialEntradaNoPedidoDeVendaInput input,
						                                                        EnterpriseDBContext dbContext);
	}
}
