using System.Text.RegularExpressions;
using Enterprise.DB;

namespace Enterprise.UseCases.CentralDeRelatorios.common;

/// <summary>
/// Valida o código de um modelo de relatório da central de relatórios ("R" seguido de 4 dígitos hexadecimais, ex.: R0025, R002A).
/// </summary>
public class ValidarCodigoModeloRelatorio
{
    private static readonly Regex _formatoCodigo = new Regex("^R[0-9A-F]{4}$", RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public bool Executar(string codigoRelatorio, EnterpriseDBContext dbContext)
    {
        if (string.IsNullOrWhiteSpace(codigoRelatorio))
            return false;

        return _formatoCodigo.IsMatch(codigoRelatorio.Trim());
    }
}
