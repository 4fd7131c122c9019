/*
 * Input naming the state rate record to delete and its deleting user.
 */
namespace Enterprise.UseCases.TaxaseImpostos
{
    public record ExcluirIBS_EstadualInput
    {
        public int Id { get; set; }
        public int AtualizadoPor { get; set; }
    }
}
