/*
 * Contract of ten parameterless methods, each returning a ContratoEntradaETLOutput. Unlike the use
 * cases around it, nothing is wrapped in ResultadoOperacao and no database context is passed.
 */
namespace Enterprise.UseCases.ETL.Contratos
{
	public interface IObterContratoEntradaETL
	{
		ContratoEntradaETLOutput ExecutarPessoa();
		ContratoEntradaETLOutput ExecutarProduto();
        ContratoEntradaETLOutput ExecutarEndereco();
        ContratoEntradaETLOutput ExecutarClasseDeProduto();
        ContratoEntradaETLOutput ExecutarEstoqueFiscal();
        ContratoEntradaETLOutput ExecutarEstoqueFiscalItem();
        ContratoEntradaETLOutput ExecutarEstoqueVenda();
        ContratoEntradaETLOutput ExecutarEstoqueVendaItem();
        ContratoEntradaETLOutput ExecutarContaAPagar();
        ContratoEntradaETLOutput ExecutarContaAReceber();
	}
}
