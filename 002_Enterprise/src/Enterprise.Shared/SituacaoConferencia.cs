/*
 * Conference and separation status, where each member carries a StringValue with a short code and
 * a display label. The members have no explicit values, so their integers follow declaration order
 * from 0 to 15, and inserting or reordering members shifts every later integer.
 */
using Enterprise.ProjetoWeb.Core;

namespace Enterprise
{
    public enum SituacaoConferencia
    {
        [StringValue("0", "Não necessita de conferência")]
        NaoNecessitaDeConferencia,
        [StringValue("1", "Aguardando conferência")]
        AguardandoConferencia,
        [StringValue("2", "Parcialmente conferido")]
        ParcialmenteConferido,
        [StringValue("3", "Conferido")]
        Conferido,
        [StringValue("4", "Dispensado de conferência")]
        DispensadoDeConferencia,
        [StringValue("5", "Impressão Automática")]
        ImpressaoAutomatica,
        [StringValue("6", "Aguardando separação de lotes")]
        AguardandoSeparacaoDeLotes,
        [StringValue("7", "Parcialmente reconferido")]
        ParcialmenteReconferido,
        [StringValue("8", "Aguardando montagem de carga")]
        AguardandoMontagemDeCarga,
        [StringValue("9", "Em processo de separacao")]
        EmProcessoDeSeparacao,
        [StringValue("10", "Aguardando confirmação da ordem de separação")]
        AguardandoConfirmacaoDaOrdemDeSeparacao,
        /// <summary>
        /// From here the integer and the code diverge: this member is 11 but its code is A, and the
        /// last member, ConferidoEConfirmado, is 15 with code E.
        /// </summary>
        [StringValue("A", "Aguardando montagem de carga para faturamento da entrega")]
        AguardandoMontagemDeCargaParaFaturamentoDaEntrega,
        [StringValue("B", "Aguardando autorização para pigmentação de tinta")]
        AguardandoAutorizacaoParaPigmentacaoDeTinta,
        [StringValue("C", "Aguardando confirmação da pigmentação de tinta")]
        AguardandoConfirmacaoDaPigmentacaoDeTinta,
        [StringValue("D", "Conferido e confirmado com divergência")]
        ConferidoEConfirmadoComDivergencia,
        [StringValue("E", "Conferido e confirmado")]
        ConferidoEConfirmado
    }
}
