/*
 * Print order for quote items, as explicit numeric codes that are not contiguous.
 */
namespace Enterprise
{
	public enum OrdemImpressaoItensOrcamento
	{
		InclusaoItem = 29445,
		CodigoProduto = 29446,
		CodigoFornecedor = 29447,
		Descricao = 29448,
		LocalFisico = 29449,
		FilialRetirada = 30716,
        CargaItem = 38970,
        OrdemItem = 39174
    }
}
