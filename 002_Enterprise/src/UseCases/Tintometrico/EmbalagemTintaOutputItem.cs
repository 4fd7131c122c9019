/*
 * Carries one packaging entry: its internal code and name, an optional tint-system id, its
 * external code and an optional capacity.
 */
namespace Enterprise.UseCases.Tintometrico
{
    public record EmbalagemTintaOutputItem
    {
        public int CodigoEmbalagem { get; set; }

        public string NomeEmbalagem { get; set; } = null!;

        public int? SistemaTintometrico { get; set; }

        public string CodigoEmbalagemExterno { get; set; } = null!;

        public decimal? Capacidade { get; set; }
    }
}
