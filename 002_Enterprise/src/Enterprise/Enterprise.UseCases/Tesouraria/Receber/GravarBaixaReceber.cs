/*
 * Specialises the generic GravarBaixa for the receivable output type, adding no members.
 */
using Enterprise.UseCases.Tesouraria.Comum;
using Enterprise.UseCases.Tesouraria.Contratos;

namespace Enterprise.UseCases.Tesouraria.Receber
{
    public class GravarBaixaReceber : GravarBaixa<BaixaContaAReceberOutput>
    {
    }
}
