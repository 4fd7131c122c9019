/*
 * Input for deleting one national rate record: its Id and the deleting user.
 */
namespace Enterprise.UseCases.TaxaseImpostos
{
    public record ExcluirCBSIBS_NacionalInput
    {
        public int Id { get; set; }
        public int AtualizadoPor { get; set; }
    }
}
