/*
 * Link row joining a load capacity Id to a freight type Id.
 */
namespace Enterprise.Models
{
    public class CapacidadeCargaTipoFrete
    {
        public int Id { get; set; }
        public int IdCapacidadeCarga { get; set; }
        public int IdTipoFrete { get; set; }
    }
}
