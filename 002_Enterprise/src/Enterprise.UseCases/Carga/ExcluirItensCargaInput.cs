/*
 * Mutable record that groups one request's load number, logged user, route, optional order and
 * item ids, and IP address.
 */
using Enterprise.Web;

namespace Enterprise.UseCases.Carga;

public record ExcluirItensCargaInput
{
    public int numeroCarga { get; set; }
    public UsuarioLogado usuarioLogado { get; set; }
    public string rotaApi { get; set; }
    public int? numeroPedido { get; set; }
    public int? idItem { get; set; }
    public string enderecoIpApiEnterprise { get; set; }
}
