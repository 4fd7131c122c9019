/*
 * Wraps the promotion lot rows returned by ListarLotesProdutosEmOferta.
 */
namespace Enterprise.UseCases.AjustaEst
{
    public record LotesProdutosEmOfertaOutPut
    {
        public List<LotesProdutosEmOfertaOutPutItem> LotesProdutosOferta { get; set; }
    }
}
