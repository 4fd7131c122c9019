/*
 * Rejection reason entry: integer Id and its Motivo text.
 */
namespace Enterprise.Models
{
    public class MotivoRejeicaoCustoMedio
    {
        public int Id { get; set; }
        public string Motivo { get; set; }
    }
}
