/*
 * Listing filters: a user Oid, a numeric Tipo and an Autorizados flag.
 */
namespace Enterprise.UseCases.CaixaBancaria
{
    public class ListarCaixasBancariasInput
    {
        public int oidUsuario { get; set; }

        public double Tipo { get; set; }

        public bool Autorizados { get; set; }
    }
}
