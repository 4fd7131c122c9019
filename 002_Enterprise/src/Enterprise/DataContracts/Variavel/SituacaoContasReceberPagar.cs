/*
 * Account statuses held as fixed, non-contiguous integers from 2346 to 40762; because of the gaps,
 * a cast from an arbitrary integer may land on no named member.
 */
namespace Enterprise
{
    public enum SituacaoContasReceberPagar
    {
        Pago = 2346,
        EmAberto = 2347,
        Cancelado = 2348,
        EmPagamento = 2371,
        Efetivado = 2396,
        LucrosEPerdas = 2401,
        Devolvido = 2417,
        Exportado = 15473,
        PagamentoSolicitado = 30200,
        Tranferido = 40762
    }

}
