/*
 * Table row pairing an Id with an integer Integrador code.
 */
namespace Enterprise.Models
{
    public class ParametroIntegracaoTerceiro : BaseTabela
    {
        public int Id { get; set; }

        public int Integrador { get; set; }
    }
}
