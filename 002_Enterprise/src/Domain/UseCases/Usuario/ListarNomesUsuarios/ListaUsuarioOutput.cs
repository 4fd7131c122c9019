/*
 * Output of the user name listing: a wrapper around a list of Oid and name pairs.
 */
namespace Enterprise.UseCases.Usuario.ListarNomesUsuarios
{
    public record ListaUsuarioOutput
    {
        public List<UsuarioOutput> Usuarios { get; set; }
    }

    public record UsuarioOutput
    {
        public int Oid { get; set; }
        public string Nome { get; set; }
    }
}
