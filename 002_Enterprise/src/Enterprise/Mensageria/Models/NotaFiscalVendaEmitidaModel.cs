/*
 * Plain data holder for an issued sales invoice's number and series.
 */
namespace Enterprise.Mensageria.Models;
public class NotaFiscalVendaEmitidaModel
{
    public string Numero { get; set; }
    public string Serie { get; set; }
}
