/*
 * Self-service sale handling modes 0 to 2; NaoPermite is the default zero value.
 */
namespace Enterprise
{
    public enum TratamentoVendaAutoServicoControleValidade
    {
        NaoPermite = 0,
        PermiteComSelecaoLoteVenda = 1,
        PermiteSemSelecaoLoteVenda = 2
    }
}
