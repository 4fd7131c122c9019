/*
 * Plain data class of three int codes and a nullable Permitido, which may be unset.
 */
namespace Enterprise.Models
{
    public class UsuarioFuncionalidadeAcao
    {
        public int CodigoUsuario { get; set; }
        public int CodigoFuncionalidade { get; set; }
        public int CodigoAcao { get; set; }
        public bool? Permitido { get; set; }
    }
}
