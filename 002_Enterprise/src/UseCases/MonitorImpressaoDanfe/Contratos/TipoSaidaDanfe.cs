/*
 * Output kinds for a DANFE: PDF, ZPL label code or matrix text. Values start at 1, so a default
 * zero is unnamed.
 */
namespace Enterprise.UseCases.MonitorImpressaoDanfe;

public enum TipoSaidaDanfe
{
    Pdf = 1,
    Zpl = 2,
    TextoMatricial = 3
}
