/*
 * Result record holding an optional intercompany configuration; the property may be null.
 */
using Enterprise.Models;

namespace Enterprise.UseCases.InterCompany
{
    public record BuscarConfiguracaoInterCompanyOutput
    {
        public ConfiguracaoInterCompany? Configuracao { get; set; }
    }
}
