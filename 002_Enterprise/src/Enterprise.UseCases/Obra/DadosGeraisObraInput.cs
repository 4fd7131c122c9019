/*
 * Holds the general obra data as settable properties; IdObra and the Oid fields are nullable, so
 * each may be left unset, and the lists carry bare ints.
 */
using System.Collections.Generic;

namespace Enterprise.UseCases.Obra;
public record DadosGeraisObraInput
{
    public int? IdObra { get; set; }
    public IList<int> ProfissionaisIndicadores { get; set; }
    public string Apelido { get; set; }
    public string CodigoVendedor { get; set; }
    public string CodigoVendedorVinculado { get; set; }
    public int? OidUsuario { get; set; }
    public int? OidFilial { get; set; }
    public IList<int> DestinosImovel { get; set; }
}
