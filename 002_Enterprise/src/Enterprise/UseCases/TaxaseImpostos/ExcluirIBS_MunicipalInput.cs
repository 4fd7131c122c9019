/*
 * Input naming the municipal rate record to delete and its deleting user.
 */
namespace Enterprise.UseCases.TaxaseImpostos
{
    public record ExcluirIBS_MunicipalInput
    {
        public int Id { get; set; }
        public int AtualizadoPor { get; set; }
    }
}
