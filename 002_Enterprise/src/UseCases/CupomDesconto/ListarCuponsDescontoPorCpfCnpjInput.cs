/*
 * Request record that holds two string lists, Filiais and Referencias, for a coupon listing.
 */
namespace Enterprise.UseCases.CupomDesconto;

public record ListarCuponsDescontoPorCpfCnpjInput
{
    public List<string> Filiais { get; set; }

    public List<string> Referencias { get; set; }
}
