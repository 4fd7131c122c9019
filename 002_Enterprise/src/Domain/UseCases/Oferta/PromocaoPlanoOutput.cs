/*
 * Payment-plan data attached to a promotion: the plan, promotion and document type codes, plus
 * optional instalment, grace, down payment and standard-rate settings.
 */
namespace Enterprise.UseCases.Oferta;

public record PromocaoPlanoOutput
{
    public int Oid { get; set; }
    public int CodigoPlanoPagamento { get; set; }
    public int CodigoPromocao { get; set; }
    public int CodigoTipoDocumento { get; set; }
    public bool? AplicaTaxaPadrao { get; set; }
    public int? NumeroParcelas { get; set; }
    public int? CarenciaMaxima { get; set; }
    public string CondicaoParcela { get; set; }
    public string CondicaoCarencia { get; set; }
    public int? Entrada { get; set; }
    public string NomeFormaDePagamento { get; set; }
}
