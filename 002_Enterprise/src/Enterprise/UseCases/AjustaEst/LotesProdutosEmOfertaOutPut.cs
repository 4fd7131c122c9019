
/*
 * Carries the offer rows that _ContinuarAposValidacoes puts in ProdutosOferta.
 */
namespace Enterprise.UseCases.AjustaEst
{
    public record ProdutosEmOfertaOutPut
    {
        public List<ProdutosEmOfertaOutPutItem> ProdutosOferta { get; set; }
    } 
}
