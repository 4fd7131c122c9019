/*
 * Request data: the domain, the user, and an optional menu-code filter.
 */
namespace Enterprise.UseCases.Seguranca
{
    public record class ObterPermissoesMenusInput
    {
        public int OidDominio { get; set; }
        public int OidUsuario { get; set; }
        public string? CodigoMenu { get; set; }
    }
}
