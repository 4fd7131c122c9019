/*
 * Sales channel row with a nullable Id and a nullable byte Inativo.
 */
namespace Enterprise.Models
{
    public class CanalVenda
    {
        public int? Id { get; set; }
        public string Descricao { get; set; }
        public byte? Inativo { get; set; }
    }
}
