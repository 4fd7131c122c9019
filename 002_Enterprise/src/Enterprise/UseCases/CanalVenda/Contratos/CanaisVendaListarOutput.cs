/*
 * Read-only record carrying one sales channel's id, description and inactive flag.
 */
namespace Enterprise.UseCases.CanalVenda.Contratos
{
    public record CanaisVendaListarOutput
    {
        public int? Id { get; set; }
        public string? Descricao { get; set; }
        public byte? Inativo { get; set; }
    }
}
